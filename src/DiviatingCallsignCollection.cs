/*
 * Keeps a typed list of DiviatingCallsign entries on CollectionBase's InnerList and adds lookup by
 * Guid alongside positional access. Clone copies the element references into a new list, not the
 * elements themselves.
 */
using System;
using System.Collections;

namespace EditVoicepack
{
	public class DiviatingCallsignCollection : CollectionBase
	{
		public DiviatingCallsignCollection()
		{
		}

		public DiviatingCallsignCollection(ICollection collection)
		{
			InnerList.AddRange(collection);
		}

		public int Add(DiviatingCallsign diviatingCallsign)
		{
			return InnerList.Add(diviatingCallsign);
		}

		public void AddRange(ICollection c)
		{
			InnerList.AddRange(c);
		}

		public void Remove(DiviatingCallsign diviatingCallsign)
		{
			InnerList.Remove(diviatingCallsign);
		}

		public DiviatingCallsign this[int index]
		{
			get
			{
				return (DiviatingCallsign)InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
		
		public DiviatingCallsign this[Guid id]
		{
			get
			{
				// Linear scan that returns the first entry whose Id matches, so later duplicates
				// are never reached; yields null when nothing matches, including on an empty list.
				foreach(DiviatingCallsign d in InnerList){
					if(d.Id == id) 
						return d;
				}
				return null;
			}
		}
		
		public int IndexOf(DiviatingCallsign diviatingCallsign)
		{
			return InnerList.IndexOf(diviatingCallsign);
		}
	
		public bool Contains(DiviatingCallsign diviatingCallsign)
		{
			return InnerList.Contains(diviatingCallsign);
		}

		public DiviatingCallsign[] ToArray()
		{
			return (DiviatingCallsign[])InnerList.ToArray(typeof(DiviatingCallsign));
		}
		
		public DiviatingCallsignCollection Clone()
		{
			return new DiviatingCallsignCollection(InnerList);
		}
	}
}
