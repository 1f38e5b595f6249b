# Stand-in for the Pinggy client (an ssh tunnel to a.pinggy.io, which needs the internet), run by `npm run start`
# in VelraNo's pinggy folder. It reads the .env that VelraNo writes (PINGGY_TOKEN, LOCAL_PROTOCOL, LOCAL_DOMAIN,
# LOCAL_PORT), writes the lines Pinggy prints into output.log (a free tunnel without a token says it is not
# authenticated), and runs until it is stopped.
import hashlib, os, signal, sys, time

def read_env():
    try:
        return dict(l.strip().split("=", 1) for l in open(".env") if "=" in l and not l.startswith("#"))
    except FileNotFoundError:
        return {}

# VelraNo writes .env beside the start without waiting for it: wait for it a little
env = read_env()
for _ in range(50):
    if env.get("LOCAL_DOMAIN") and env.get("LOCAL_PORT"):
        break
    time.sleep(0.2)
    env = read_env()
if not env.get("LOCAL_DOMAIN") or not env.get("LOCAL_PORT"):
    print("error: LOCAL_DOMAIN and LOCAL_PORT are required", file=sys.stderr)
    sys.exit(1)
token = env.get("PINGGY_TOKEN", "")
name = hashlib.sha1(f"{token}|{env['LOCAL_DOMAIN']}|{time.time()}".encode()).hexdigest()[:10]
host = f"{name}.a.pinggy.link" if token else f"rn{name}.a.free.pinggy.link"
lines = [] if token else ["You are not authenticated.",
                          "Your tunnel will expire in 60 minutes. Upgrade to Pinggy Pro to get unrestricted tunnels. https://dashboard.pinggy.io"]
lines += [f"Forwarding to {env.get('LOCAL_PROTOCOL', 'http')}://{env['LOCAL_DOMAIN']}:{env['LOCAL_PORT']}",
          f"http: http://{host}", f"https: https://{host}"]
with open("output.log", "a") as f:
    f.write("\n".join(lines) + "\n")
signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
while True:
    time.sleep(3600)
