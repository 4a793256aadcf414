namespace SqlMiM.SqlServer.ServerStats
{
}
