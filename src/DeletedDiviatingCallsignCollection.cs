/*
 * Keeps a typed list of DeletedDiviatingCallsign entries on CollectionBase's InnerList and uses it
 * as a pool of ids. ReusableId pops the most recently added entry and returns its Id, falling back
 * to a new Guid when the pool is empty.
 */
using System;
using System.Collections;

namespace EditVoicepack
{
	public class DeletedDiviatingCallsignCollection : CollectionBase
	{
		public DeletedDiviatingCallsignCollection()
		{
		}

		public DeletedDiviatingCallsignCollection(ICollection collection)
		{
			InnerList.AddRange(collection);
		}

		public int Add(DeletedDiviatingCallsign deletedDiviatingCallsign)
		{
			return InnerList.Add(deletedDiviatingCallsign);
		}

		public void AddRange(ICollection c)
		{
			// Elements are not type-checked here, so only DeletedDiviatingCallsign values should
			// be passed, or the indexer cast and ToArray will fail later.
			InnerList.AddRange(c);
		}

		public void Remove(DeletedDiviatingCallsign deletedDiviatingCallsign)
		{
			InnerList.Remove(deletedDiviatingCallsign);
		}

		public DeletedDiviatingCallsign this[int index]
		{
			get
			{
				return (DeletedDiviatingCallsign)InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
		
		public int IndexOf(DeletedDiviatingCallsign deletedDiviatingCallsign)
		{
			return InnerList.IndexOf(deletedDiviatingCallsign);
		}
	
		public bool Contains(DeletedDiviatingCallsign deletedDiviatingCallsign)
		{
			return InnerList.Contains(deletedDiviatingCallsign);
		}

		public DeletedDiviatingCallsign[] ToArray()
		{
			return (DeletedDiviatingCallsign[])InnerList.ToArray(typeof(DeletedDiviatingCallsign));
		}
		
		public DeletedDiviatingCallsignCollection Clone()
		{
			return new DeletedDiviatingCallsignCollection(InnerList);
		}
		
		public Guid ReusableId
		{
			get
			{
				// Each read removes one entry: with three entries the first read returns index 2's
				// Id and leaves two.
				Guid c = Guid.NewGuid();
				if(Count != 0) {
					c = this[Count - 1].Id;
					RemoveAt(Count - 1);
				}
				
				return c;
			}
		}
	}
}
