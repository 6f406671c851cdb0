using System;
using System.Collections;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace EditVoicepack
{
    public class GroupReferences : IEnumerable
    {
        ArrayList references = new ArrayList();

        public GroupReferences()
        {
		}

        public void Add(GroupReference reference)
        {
            references.Add(reference);
        }

        /// <summary>
        /// XmlSerializer fills IEnumerable collections through a public Add that takes object.
        /// </summary>
        public void Add(object reference)
        {
            Add((GroupReference)reference);
        }

        public IEnumerator GetEnumerator()
        {
            return references.GetEnumerator();
        }

        public int Count
        {
            get
            {
                return references.Count;
            }
        }

        /// <summary>
        /// Removes only the first reference with this id. It also drops that id's Modification from
        /// the referenced group, so the matching reference must have its Group set. Deserialized
        /// references have none.
        /// </summary>
        public void Remove(GuidId guidId)
        {
            foreach (GroupReference reference in references)
            {
                if (reference.GuidId.ToString() == guidId.ToString())
                {
                    // Also remove the Modification that refers to our group
                    Modification modification = 
                        reference.Group.Modifications[guidId];
                    // Group already has no reference to this group
                    // so the modification referring to this group is outdated
                    if (modification != null)
                    {
                        reference.Group.Modifications.Remove(modification);
                    }
                   
                    references.Remove(reference);
                    // Leaving the loop here is required, because the ArrayList enumerator throws
                    // once the list has changed.
                    break;
                }
            }
        }

        public void Clear()
        {
            references.Clear();
        }

        public GroupReferences Clone()
        {
            GroupReferences cloneReferences = new GroupReferences();

            foreach (GroupReference reference in this)
            {
                cloneReferences.Add(reference.Clone());
            }

            return cloneReferences;
        }


        public GroupReference this[int index]
        {
            get
            {
                return (GroupReference)this.references[index];
            }
        }

        /// <summary>
        /// Matches by Guid value, not by instance.
        /// </summary>
        public bool Contains(GuidId guidId)
        {
            foreach (GroupReference reference in references)
            {
                if (reference.GuidId.Equals(guidId))
                {
                    return true;
                }
            }

            return false;
        }


    }
}
