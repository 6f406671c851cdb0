/*
 * Holds the top-level groups for XML and finds a group by the first word of an identifier. The
 * public LocateMatchingCustomGroup derives an upper-case prefix, and the private overload searches
 * the tree for a group whose IdentifierPrefix equals it.
 */
using System;
using System.Collections;

namespace EditVoicepack
{
	[System.Xml.Serialization.XmlTypeAttribute(
	 Namespace="html://voicepack.example/FlightSimulator/EditVoicepack",
	 TypeName="groups"
	 )]
	public class GroupsRoot
    {
        Groups groups = new Groups();

        [System.Xml.Serialization.XmlElement("group", typeof(Group))]
		public Groups Items
        {
			get
            {
                return groups;
			}
		}

        public GroupsRoot()
        {
		}

        public int Count
        {
            get
            {
                return Items.Count;
            }
        }

        public Group this[int index]
        {
            get
            {
                return this.Items[index];
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public Group LocateMatchingCustomGroup(string identifier)
        {
            // "tower clearance" gives "TOWER", and text with no space maps to "SPECIAL".
            int pos = identifier.IndexOf(" ");
            if (pos >=0) {
                identifier = identifier.Substring(0,pos);
            } else {
                identifier = "SPECIAL";
            }
            return LocateMatchingCustomGroup(identifier.ToUpper(), groups);
        }

        private Group LocateMatchingCustomGroup(string identifierPrefix, Groups groups)
        {
            Group group = null;

            foreach (Group g in groups)
            {
                // A later sibling that matches replaces an earlier result, but subtrees are
                // searched only until some group is found, so a match among a later sibling's
                // children does not override it.
                if (g.IdentifierPrefix == identifierPrefix) 
                {
                    group = g;
                }
                
                if (group == null)
                {
                    group = LocateMatchingCustomGroup(identifierPrefix, g.Items);
                }
            }

            return group;
        }
    }
}
