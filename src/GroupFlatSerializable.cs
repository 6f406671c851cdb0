/*
 * Stores one group for XML without its children, keeping its place in the tree only as the
 * parent's id in a "parent" attribute. The constructor clones the group and empties the clone's
 * Items, so the nesting survives only through ParentIdText, which writes and reads the GuidId text
 * form.
 */
namespace EditVoicepack
{
	[System.Xml.Serialization.XmlTypeAttribute(
	 Namespace="html://voicepack.example/FlightSimulator/EditVoicepack",
	 TypeName="flatgroup"
	 )]
	public class GroupFlatSerializable
	{
		private Group group;
        private GuidId parentId = null;

		/// <remarks/>
		[System.Xml.Serialization.XmlElementAttribute("group")]
		public Group Group
		{
			get
			{
                return group;
			}
			set
			{
                group = value;
			}
		}

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public GuidId ParentId
        {
            get
            {
                return parentId;
            }
            set
            {
                parentId = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute("parent")]
        public string ParentIdText
        {
            get
            {
                return parentId == null ? null : parentId.ToString();
            }
            set
            {
                // The first two characters are the prefix that GuidId.ToString adds, so "ID"
                // followed by the guid text reads back as the same id.
                parentId = value == null ? null : new GuidId(new System.Guid(value.Substring(2)));
            }
        }

        public GroupFlatSerializable()
		{
		}

        public GroupFlatSerializable(Group group)
        {
            this.group = (Group)group.Clone();

            // A top-level group has no parent, so ParentId stays null and no parent attribute is
            // written.
            if( group.Parent != null )
            {
                this.parentId = group.Parent.GuidId;    
            }

            this.group.Items.Clear();
        }


    }
}
