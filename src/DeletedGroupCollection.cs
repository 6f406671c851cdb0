using System;
using System.Collections;

namespace EditVoicepack
{
	public class DeletedGroupCollection : CollectionBase
	{
		public DeletedGroupCollection()
		{
		}

		public DeletedGroupCollection(ICollection collection)
		{
			InnerList.AddRange(collection);
		}

		public int Add(DeletedGroup deletedGroup)
		{
			return InnerList.Add(deletedGroup);
		}
	
		/// <summary>
		/// Subgroups go in before their parent, recursing through nested groups, so a parent is
		/// always listed after all of its children.
		/// </summary>
		public void Add(Group g)
		{
			//Prima di rimuovere un gruppo devo aggiungere in deleted la lista
			foreach(Group subItem in g.Items){
				Add(subItem);
			}			
			
			
			//Now I add the group itself
			Add(new DeletedGroup(g));
		}
		
		public void AddRange(ICollection c)
		{
			InnerList.AddRange(c);
		}

		public void Remove(DeletedGroup deletedGroup)
		{
			InnerList.Remove(deletedGroup);
		}

		public DeletedGroup this[int index]
		{
			get
			{
				return (DeletedGroup)InnerList[index];
			}
			set
			{
				InnerList[index] = value;
			}
		}
		
		public int IndexOf(DeletedGroup deletedGroup)
		{
			return InnerList.IndexOf(deletedGroup);
		}
	
		public bool Contains(DeletedGroup deletedGroup)
		{
			return InnerList.Contains(deletedGroup);
		}

		public DeletedGroup[] ToArray()
		{
			return (DeletedGroup[])InnerList.ToArray(typeof(DeletedGroup));
		}
		
		public DeletedGroupCollection Clone()
		{
			return new DeletedGroupCollection(InnerList);
		}
		
		//Used to reorder Items
		public void Sort ()
	  {
	      InnerList.Sort();
	  }
	  
	  /// <summary>
	  /// The result is only valid after Sort. A miss gives a negative number, the bitwise
	  /// complement of the insert position.
	  /// </summary>
	  public int BinarySearch(GuidId guidId)
	  {
	  		// This throwaway item exists only to carry the key that the comparison reads.
	  		DeletedGroup fake = new DeletedGroup();
	  		fake.GuidId = guidId;
	      return InnerList.BinarySearch(fake);
	  }
	  
	  //Funzione che genera o ricicla il guidId che ci serve
	  public GuidId ReuseGuidId()
	  {
	  	GuidId g = new GuidId(Guid.NewGuid());
	  	
	
			
			//Reutilizzo sempre quello in cima perchè è in ordine di id (dal più vecchio)
			if(Count > 0){
				g = this[0].GuidId;
				RemoveAt(0);
			}
				
					
			return g;
	  }
		
		
	}
}
