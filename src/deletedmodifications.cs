/*
 * Typed list of DeletedModification records held in an ArrayList, with enumeration and access by
 * position.
 */
using System.Xml.Serialization;
using System.Collections;

namespace EditVoicepack
{
	public class DeletedModifications : IEnumerable
	{
		private ArrayList list = new ArrayList();

		public DeletedModifications()
		{}

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}

		public void Add(DeletedModification modification)
		{
			list.Add(modification);
		}
		/// <summary>
		/// XmlSerializer needs a public Add(object) on an IEnumerable collection to fill it when
		/// reading. Any other type fails the cast.
		/// </summary>
		public void Add(object modification)
		{
			Add((DeletedModification)modification);
		}

		/// <summary>
		/// ArrayList.Remove uses Equals, which DeletedModification does not override, so only that
		/// same instance is removed.
		/// </summary>
		public void Remove(DeletedModification dm)
		{
			list.Remove(dm);
		}

		public int Count
		{
			get { return list.Count; }
		}

		public DeletedModification this[int index]
		{
			get { return (DeletedModification)list[index]; }
		}

		public void Clear()
		{
			list.Clear();
		}
		#endregion
	}
}
