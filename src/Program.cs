using HRServer.Models;

namespace HRServer
{
    /// <summary>
    /// Entry point for the horse records service; it can run from a console or under the Windows
    /// service host.
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            // Ensure the current directory is set to the application's base directory
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

            // The builder is created after the directory change so content root and relative data
            // paths resolve next to the executable, not the service host's working folder.
            var builder = WebApplication.CreateBuilder(args);

            // Add services
            builder.Host.UseWindowsService(); // Enable Windows Service integration
            builder.Services.AddControllers();
            // The policy allows any origin, method and header, so browser pages served from other
            // origins can call the API.
            builder.Services.AddCors(options =>
            {
                options.AddPolicy("AllowAllOrigins", policy =>
                {
                    policy.AllowAnyOrigin()
                          .AllowAnyMethod()
                          .AllowAnyHeader();
                });
            }); // Add CORS service
            builder.Services.AddEndpointsApiExplorer();
            builder.Services.AddSwaggerGen(); // Add Swagger services

            // Configure to listen on port 5180
            builder.WebHost.UseUrls("http://localhost:5180");

            // All services must be registered before Build; the container is read-only afterwards.
            var app = builder.Build();

            // Configure middleware (Swagger, etc.)
            if (app.Environment.IsDevelopment())
            {
                app.UseSwagger();
                app.UseSwaggerUI();
            }

            // Use CORS middleware before routing requests
            app.UseCors("AllowAllOrigins");

            app.UseAuthorization();
            app.MapControllers();

            // Load horse data at startup
            HorseFactory.LoadHorsesFromFile();

            // Blocks until shutdown; horses must be loaded before this so the first request sees
            // them.
            app.Run();
        }
    }
}
