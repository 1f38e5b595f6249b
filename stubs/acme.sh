#!/bin/sh
# Stand-in for acme.sh (the ACME client script), which the Add-certificate page runs for ACME certificates
# (AddCertificateViewModel.PrepareAcmeEnvironment). The real one asks Let's Encrypt / ZeroSSL / Buypass over the
# internet and proves the domains through a DNS provider's API; this one issues from a local CA of its own (made with
# openssl on first use, in ca/ beside this script). It reads what the page passes:
#   --issue -d <domain[,domain…]> --server <ca> --dns <provider> [NAME=token …] --cert-home <folder> -w <main domain>
#   [--keylength ec-256|ec-384|2048|3072|4096] --log <file> [--email …] [--eab-kid … --eab-hmac-key …] [--debug]
# and writes <cert-home>/<main domain>.cert and .key (where the page reads them), ca.cer and fullchain.cer.
# Exit 1 when it can't issue (bad domain, no DNS provider or token), as acme.sh does.
set -u
here=$(cd "$(dirname "$0")" && pwd)
domains= dns= home= log=/dev/null keylength=2048 tokens=0 issue=0
while [ $# -gt 0 ]; do
  case "$1" in
    --issue) issue=1 ;;
    -d|--domain) domains=$2; shift ;;
    --dns) dns=$2; shift ;;
    --cert-home) home=$2; shift ;;
    --keylength|-k) keylength=$2; shift ;;
    --log) log=$2; shift ;;
    --server|-w|--webroot|--email|--eab-kid|--eab-hmac-key) shift ;;
    *=*) export "$1"; tokens=$((tokens + 1)) ;;
  esac
  shift
done
say() { echo "[$(date)] $*"; echo "[$(date)] $*" >> "$log"; }
fail() { say "$*" >&2; exit 1; }

[ $issue = 1 ] || fail "Only --issue is supported here."
[ -n "$domains" ] && [ -n "$home" ] || fail "Usage: acme.sh --issue -d <domain> --dns <provider> --cert-home <folder>"
[ -n "$dns" ] || fail "No DNS API provider given (--dns dns_xx)."
[ $tokens -gt 0 ] || fail "$dns: no API credentials given; please set them (NAME=token)."
main=${domains%%,*}
san=
for d in $(echo "$domains" | tr ',' ' '); do
  echo "$d" | grep -Eq '^(\*\.)?([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$' || fail "Invalid domain: $d"
  san="${san:+$san,}DNS:$d"
done
say "Using CA: local stand-in CA ($here/ca)"
say "Getting domain auth token for each domain via $dns"

ca="$here/ca"
if [ ! -f "$ca/ca.key" ]; then
  mkdir -p "$ca"
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$ca/ca.key" -out "$ca/ca.crt" -days 3650 \
    -subj "/CN=acme.sh stand-in CA" >/dev/null 2>&1 || fail "Could not create the local CA in $ca"
fi

mkdir -p "$home"
case "$keylength" in
  ec-256) openssl ecparam -name prime256v1 -genkey -noout -out "$home/$main.key" ;;
  ec-384) openssl ecparam -name secp384r1 -genkey -noout -out "$home/$main.key" ;;
  ec-521) openssl ecparam -name secp521r1 -genkey -noout -out "$home/$main.key" ;;
  *) openssl genrsa -out "$home/$main.key" "$keylength" ;;
esac 2>/dev/null || fail "Could not create the key ($keylength)"
ext=$(mktemp)
printf 'subjectAltName=%s\nbasicConstraints=CA:FALSE\nextendedKeyUsage=serverAuth\n' "$san" > "$ext"
openssl req -new -key "$home/$main.key" -subj "/CN=$main" 2>/dev/null |
  openssl x509 -req -CA "$ca/ca.crt" -CAkey "$ca/ca.key" -CAcreateserial -days 90 -extfile "$ext" \
    -out "$home/$main.cert" 2>/dev/null
rc=$?
rm -f "$ext"
[ $rc = 0 ] || fail "Sign failed for $domains"
cp "$ca/ca.crt" "$home/ca.cer"
cat "$home/$main.cert" "$ca/ca.crt" > "$home/fullchain.cer"
say "Cert success."
say "Your cert is in: $home/$main.cert"
say "Your cert key is in: $home/$main.key"
say "And the full chain certs is there: $home/fullchain.cer"
