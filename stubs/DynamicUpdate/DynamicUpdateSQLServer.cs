// Stand-in for the DynamicUpdate library's SQL Server class: the same PostgreSQL access as its base.
namespace DynamicUpdate
{
    public class DynamicUpdateSQLServer : DynamicUpdate
    {
    }
}
