/*
 * Contract for a named module with init, run, stop and cleanup steps.
 */
namespace DorlaNex.Common.Interfaces
{
	public interface IModule
	{
		string ModuleName { get; }

		void Init();
		void Run();
		void Stop();
		void Cleanup();
	}
}
