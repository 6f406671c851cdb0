using System;
using System.Xml.Serialization;

namespace EditVoicepack
{
	/// <summary>
	/// A class for containing wave marker data
	/// </summary>
	public class WaveMarker:IComparable
	{
		public WaveMarker()
		{
		}

		public WaveMarker(uint position, string name)
		{
			Position = position;
			Name = name;
		}

		// Contains the position of the marker
		private uint position;

        [XmlAttribute("position")]
		public uint Position
		{
			get
			{
				return this.position;
			}

			set
			{
				// Emit change events
				if(PositionChanging != null)
					PositionChanging(this, new EventArgs());
				this.position = value;
				if(PositionChanged != null)
					PositionChanged(this, new EventArgs());
			}
		}

		public event EventHandler PositionChanging;
		public event EventHandler PositionChanged;

		// Contains the name of the marker
		private string name;

        [XmlAttribute("name")]
		public string Name
		{
			get
			{
				return this.name;
			}

			set
			{
				// Trim the string before saving it
				string newName = value.Trim();

				// Emit change events
				if(NameChanging != null)
					NameChanging(this, new EventArgs());
				this.name = newName;
				if(NameChanged != null)
					NameChanged(this, new EventArgs());
			}
		}
		public event EventHandler NameChanging;
		public event EventHandler NameChanged;

		/// <summary>
		/// IComparable interface for sorting
		/// </summary>
		/// <param name="obj">The object to compare to</param>
		/// <returns>Pos-neg-0 accordingly if position is bigger, lesser or the same</returns>
		public int CompareTo(object obj)
		{
			if(!(obj is WaveMarker))
				throw new ArgumentException("Trying to compare a marker with something it does not know what is!");

			WaveMarker wm = (WaveMarker)obj;

			// Ordering uses position alone, so markers with the same position compare equal
			// whatever their names.
			return (this.position.CompareTo(wm.Position));
		}

		public override string ToString()
		{
			return this.name + " (" + this.position + ")";
		}

		public override bool Equals(object obj)
		{
			if(!(obj is WaveMarker))
				return false;
			WaveMarker wm = (WaveMarker)obj;
			
			if(this.position != wm.Position)
				return false;
			if(this.name != wm.Name)
				return false;
			
			return true;
		}

		public override int GetHashCode()
		{
			// The hash uses position alone, which is consistent with Equals since equal markers
			// always share a position.
			return this.position.GetHashCode();
		}

		/// <summary>
		/// Clones the wave marker
		/// </summary>
		/// <returns>The cloned wave marker</returns>
		public WaveMarker Clone()
		{
			// Event subscribers are not copied to the clone.
			return new WaveMarker(this.Position, this.Name);
		}
	} // WaveMarker
} // namespace EditVoicepack
