namespace Add.Utilities
{
	/// <summary>
	/// Чтение параметров модулей из файла конфигурации (Config/Module/Parameter)
	/// </summary>
	public interface IConfigReader
	{
	}
}
