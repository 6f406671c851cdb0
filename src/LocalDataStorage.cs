namespace EditVoicepack
{
	/// <summary>
	/// The editor's local data: the group tree, the modifications and the diviating callsigns.
	/// </summary>
	public class LocalDataStorage
	{
		/// <summary>
		/// Voice slots of a modification, Voice0 to Voice10.
		/// </summary>
		public const int NumberOfVoices = 11;

		private GroupsRoot groupsRoot = new GroupsRoot();
		private Modifications modifications = new Modifications();
		private DiviatingCallsignCollection diviatingCallsigns = new DiviatingCallsignCollection();

		public LocalDataStorage()
		{
		}

		public GroupsRoot GroupsRoot
		{
			get
			{
				return groupsRoot;
			}
		}

		public Modifications Modifications
		{
			get
			{
				return modifications;
			}
		}

		public DiviatingCallsignCollection DiviatingCallsigns
		{
			get
			{
				return diviatingCallsigns;
			}
		}
	}
}
