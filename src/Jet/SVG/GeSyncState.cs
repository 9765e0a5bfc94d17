namespace Jet.SVG
{
	/// <summary>
	/// A change counter. The owner of some state calls Touch when it changes; a reader keeps its
	/// own GeSyncState and calls Sync against the owner's to learn whether it is behind.
	/// </summary>
	public class GeSyncState
	{
		private int m_Version;

		public void Touch()
		{
			m_Version++;
		}

		/// <summary>
		/// True when this state already matched source; otherwise it catches up and returns false.
		/// </summary>
		public bool Sync(ref GeSyncState source)
		{
			if (m_Version == source.m_Version)
			{
				return true;
			}

			m_Version = source.m_Version;
			return false;
		}
	}
}
