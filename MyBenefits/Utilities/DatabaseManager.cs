/*
 * Stores DeviceData rows in a local SQLite file. The constructor opens the file and creates the
 * table if needed. AddMember clears any existing rows before inserting, so the table holds one
 * row. GetMemberData returns the first row, or null when the table is empty or the query throws.
 */
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using MyBenefits.Services.Models;
using SQLite;
using Xamarin.Forms;

namespace MyBenefits.Utilities
{
    public class DatabaseManager
    {
        SQLiteConnection databaseLocal;

        public DatabaseManager(string dbPath)
        {
            databaseLocal = new SQLiteConnection(dbPath, true);
            databaseLocal.CreateTable<DeviceData>();
        }



        public void AddMember(DeviceData memberData)
        {
            if (GetMemberData() != null)
                databaseLocal.DeleteAll<DeviceData>();
            databaseLocal.Insert(memberData);
        }


        public void DeleteData()
        {
            databaseLocal.DeleteAll<DeviceData>();
        }

        public DeviceData GetMemberData()
        {
            try
            {
                return databaseLocal.Table<DeviceData>().First();
            }
            catch { return null; }
        }
    }
}
