/*
 * Refers to a group by its id, so the XML holds only an "idref" attribute while the Group object
 * stays in memory. GuidIdText turns the GuidId to and from the text form written by
 * GuidId.ToString, and the constructor that takes a group sets both the id and the object.
 */
namespace EditVoicepack
{
	[System.Xml.Serialization.XmlTypeAttribute(
	 Namespace="html://voicepack.example/FlightSimulator/EditVoicepack",
	 TypeName="groupreference"
	 )]
	public class GroupReference
	{
        private GuidId guidId;
        private Group group = null;


        [System.Xml.Serialization.XmlIgnoreAttribute()]
		public GuidId GuidId
        {
            get
            {
                return guidId;
            }
            set
            {
                guidId = value;
            }
        }

		/// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute("idref")]
        public string GuidIdText
        {
            get
            {
                // The serializer and Clone both read this, so guidId must be set first; the
                // parameterless constructor leaves it null.
                return guidId.ToString();
            }
            set
            {
                guidId = new GuidId(new System.Guid(value.Substring(2)));
            }
        }

        public GroupReference()
		{
		}

        /// <summary>
        /// Copies the id, through its text form, and the group.
        /// </summary>
        public GroupReference Clone()
        {
            GroupReference clone = new GroupReference();

            clone.GuidIdText = this.GuidIdText;
            // The clone shares the same Group object rather than copying it.
            clone.Group = this.Group;

            return clone;
        }

        public GroupReference(Group group)
        {
            this.guidId = group.GuidId;
            this.Group = group;
        }

        // Only save the guidId, not the group

        [System.Xml.Serialization.XmlIgnoreAttribute()]
        internal Group Group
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
    }
}
