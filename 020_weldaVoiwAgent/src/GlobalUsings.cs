// The agent's service managers share their base and event arguments with the background link
// service (025): WServiceManager, WServiceEventArgs, WServiceRequestEventArgs, WServiceInfoEventArgs,
// CommandLineArguments.
global using weldaVo.iwlBackground;
