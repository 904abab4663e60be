/*
 * Declares a text-based server client: entity calls pass and return plain strings, and only file
 * downloads return a bool.
 */
namespace MelraVia.MT.Interfaces
{
	public interface IRestClient
	{
		void SetBaseAddress(string BaseAddress);
		string QueryServer(string EntityName, string EntityID, string EntityParameters);
		string WriteServer(string EntityName, string SerializedEntity);
		string DeleteEntity(string EntityName, string EntityID, string EntityParameters);
		bool QueryServerDownloadFile(string FileURL, string DownloadTo);
	}
}
