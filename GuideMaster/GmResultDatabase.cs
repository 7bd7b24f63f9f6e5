/*
 * Entity Framework context that stores GmResult rows in a SQLite file inside the data folder;
 * creating an instance creates the database file and schema when they are missing.
 */
using System;
using System.IO;
using Microsoft.EntityFrameworkCore;
using MyDebug;

namespace GuideMaster
{
    public class GmResultDatabase : DbContext
    {
        public virtual DbSet<GmResult> ResultList { get; set; }

        public GmResultDatabase()
        {
            try
            {
                // A failure here is only logged; the constructor does not rethrow.
                Database.EnsureCreated();
            }
            catch (Exception e)
            {
                MyDbg.WriteLine(e.Message);
            }
        }

        protected override void OnConfiguring(DbContextOptionsBuilder optionbuilder)
        {
            string fileName = Path.Combine(Global.dataFolderName, Constants.gmResultListDatabaseFileName);
            optionbuilder.UseSqlite($"Data Source={fileName}");
        }
    }
}
