/*
 * Observer interface for server additions, removals and search completion.
 */
namespace MediaController.MediaServer
{
	public interface IServerManagerCallback
	{
		void ServerAdded(Server server);
		void ServerRemoved(Server server);
		void ServerSearchComplete();
	}
}
