/*
 * Hosts Worker as a background service, registered to run as a Windows service under a fixed name.
 */
using Pellaza.Service;

var builder = Host.CreateApplicationBuilder(args);
builder.Services.AddHostedService<Worker>();
builder.Services.AddWindowsService(options =>
{
    options.ServiceName = "Pellaza Compliance Service";
});
var host = builder.Build();
host.Run();
