namespace VelraNo.Utils.Constants
{
    // caddy command lines of the Caddy settings page: `caddy validate --config <file> --adapter caddyfile`, and
    // `caddy start` (returns once caddy runs in the background) after the running caddy is killed.
    public static class VelraNoCrossPlatform
    {
        public const string CaddyConfAdaptCommand = "validate --config \"";
        public const string CaddyConfValidCommand = "\" --adapter caddyfile";
        public const string CaddyNgxAdaptSuccess = "Valid configuration";
        public const string CaddyConfRunCommand = "start --adapter caddyfile --config ";
        public const string KillAllCaddy = "caddy";
    }
}
