using Microsoft.Extensions.DependencyInjection;

namespace SelreTia.Helper
{
    /// <summary>
    /// Holt einen Scoped-Service (z. B. mit eigenem DbContext) aus einem neuen Scope des
    /// App.ServiceProvider; der Scope bleibt offen, solange der Service benutzt wird.
    /// </summary>
    public static class ScopedServiceHelper
    {
        public static T GetScopedService<T>() where T : notnull
        {
            return App.ServiceProvider.CreateScope().ServiceProvider.GetRequiredService<T>();
        }
    }
}
