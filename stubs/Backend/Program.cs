// Starts the backend stand-in and runs until Ctrl+C.
var server = new BackendServer();
await server.StartAsync();
await server.WaitForShutdownAsync();
