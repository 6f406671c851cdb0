/*
 * Wraps a Guid as an id whose text form is "ID" plus the lowercase guid, which the string
 * constructor reads back by dropping the first two characters. Equals and GetHashCode compare the
 * Guid value, so separate instances holding the same guid are equal.
 */
using System;
using System.Xml.Serialization;

namespace EditVoicepack
{
    public class GuidId
    {
        private Guid guid;

        public GuidId(): this(Guid.Empty)
        {
		}

        public GuidId(Guid guid)
        {
            this.guid = guid;
        }

        /// <summary>
        /// Reads back the text that ToString writes.
        /// </summary>
        public GuidId(string text): this(new Guid(text.Substring(2)))
        {
        }

        static private String GetText(Guid guid)
        {
            return "ID" + guid.ToString().ToLower();
        }

        /// <summary>
        /// Returns a new instance on each call; compare it with Equals, because == compares
        /// references.
        /// </summary>
        static public GuidId Empty()
        {
            return new GuidId(Guid.Empty);
        }

        static public GuidId NewGuid()
        {
            return new GuidId(Guid.NewGuid());
        }

        [XmlIgnore()]
        public Guid Guid
        {
            get { return guid; }
        }

        public override String ToString()
        {
            return GetText(guid);
        }

        public override bool Equals(object obj)
        {
            GuidId guidid = obj as GuidId;

            if (guidid == null)
            {
                return false;
            }

            return this.guid.Equals(guidid.guid);
        }

        public override int GetHashCode()
        {
            return this.guid.GetHashCode();
        }
    }
}
