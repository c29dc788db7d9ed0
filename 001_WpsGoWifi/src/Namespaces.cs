// Namespaces that using directives name, and the name of the log that Utility writes as nameof(Main).
namespace WpsGoWifi.Server { }
namespace WpsGoWifi.Viatalk { }
namespace WpsGoWifi.Main { }
