/*
 * Registers an IConfiguration singleton built from in-memory defaults, overridden by an optional
 * appsettings.json in the current directory that is reloaded when it changes.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Faces.Detector;

public static class ConfigurationInjection
{
	public static void AddConfiguration(this ServiceCollection serviceCollection) {
		ConfigurationBuilder builder = new ConfigurationBuilder();
		builder.AddInMemoryCollection(DefaultConfigurationStrings)
			.SetBasePath(Directory.GetCurrentDirectory())
			.AddJsonFile("appsettings.json", optional: true, reloadOnChange: true);
		IConfigurationRoot configuration = builder.Build();
		serviceCollection.AddSingleton<IConfiguration>(configuration);
	}

	/// <summary>
	/// Clustering:Delta defaults to the string "0,4"; later sources win, so appsettings.json can
	/// replace it.
	/// </summary>
	private static IReadOnlyDictionary<string, string> DefaultConfigurationStrings { get; } =
		new Dictionary<string, string> { ["Clustering:Delta"] = "0,4" };
}
