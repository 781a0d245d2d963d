namespace BrineLin
{
	/// <summary>
	/// Log levels; LogClass writes only at level 0.
	/// </summary>
	public enum LogType
	{
		error = 0
	}
}
