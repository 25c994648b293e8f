// Stand-in for the ADODB Connection COM class (host code of a WellView install): it only keeps
// what it was opened with; it reaches no database.
namespace ADODB
{
    public class Connection
    {
        public string ConnectionString { get; private set; }

        public bool IsOpen { get; private set; }

        public void Open(string connectionString, string userId, string password, int options)
        {
            ConnectionString = connectionString;
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }
}
