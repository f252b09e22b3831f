using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace SelreTia.Data
{
    /// <summary>
    /// Design-Time Factory für EF Core Migrations
    /// Dies wird nur für die Migrations-Werkzeugkette verwendet
    /// </summary>
    public class AppDbContextFactory : IDesignTimeDbContextFactory<AppDbContext>
    {
        /// <summary>
        /// Erstellt eine AppDbContext-Instanz für Migrations
        /// </summary>
        /// <param name="args">Befehlszeilenargumente</param>
        /// <returns>AppDbContext-Instanz</returns>
        public AppDbContext CreateDbContext(string[] args)
        {
            // Used only by the EF Core design-time tools; the running application receives its
            // options through the constructor and may point to another server.
            DbContextOptionsBuilder<AppDbContext> optionsBuilder = new DbContextOptionsBuilder<AppDbContext>();
            // This LocalDB connection differs from DefaultConnectionString, so migrations created
            // here target LocalDB, not SQL Express.
            optionsBuilder.UseSqlServer("Server=(localdb)\\MSSQLLocalDB;Database=SelreTia;Trusted_Connection=True;");

            return new AppDbContext(optionsBuilder.Options);
        }
    }
}
