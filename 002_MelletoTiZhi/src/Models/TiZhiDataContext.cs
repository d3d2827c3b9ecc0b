/*
 * Opens the LINQ to SQL database file TiZhi.sdf in the app's isolated storage and exposes typed
 * tables for users, tests and picks.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace Melleto.TiZhi.Models
{
    public class TiZhiDataContext : DataContext
    {
        /// <summary>
        /// The field is static and writable, so changing it alters the connection string for every
        /// later caller that reads it.
        /// </summary>
        public static string DbConnectionString = "Data Source=isostore:/TiZhi.sdf";

        public TiZhiDataContext(string connectionString)
            : base(connectionString)
        {
        }

        public Table<UserModel> Users
        {
            get
            {
                return this.GetTable<UserModel>();
            }
        }

        public Table<TestModel> Tests
        {
            get
            {
                return this.GetTable<TestModel>();
            }
        }

        public Table<PickModel> Picks
        {
            get
            {
                return this.GetTable<PickModel>();
            }
        }
    }
}
