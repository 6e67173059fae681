// Stand-in for the outside library DALMEVIA.DAL, which can't be had: only what GlobalManager calls.
// CreateDAL hands back a SQLite DAL that holds the connection string it was given.
namespace DALMEVIA.DAL
{
    public enum DBTypeEnum
    {
        SQLite
    }

    public interface IDAL
    {
        string ConnectionString { get; }
    }

    public class SQLiteDAL : IDAL
    {
        public SQLiteDAL(string connectionString)
        {
            ConnectionString = connectionString;
        }

        public string ConnectionString { get; }
    }

    public static class DALFactory
    {
        public static IDAL CreateDAL(DBTypeEnum type, string connectionString)
        {
            return new SQLiteDAL(connectionString);
        }
    }
}
