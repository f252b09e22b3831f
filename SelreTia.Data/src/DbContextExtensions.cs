using Microsoft.EntityFrameworkCore;

namespace SelreTia.Data
{
    public static class DbContextExtensions
    {
        /// <summary>
        /// Applies all pending migrations and creates the database if it does not exist; call it
        /// once at startup before any service touches the tables.
        /// </summary>
        public static void EnsureDatabaseUpdated(this AppDbContext context)
        {
            // Ensure the database is created and migrations are applied
            context.Database.Migrate();
        }
    }
}
