using System;
using System.Collections;

namespace EditVoicepack
{
	/// <summary>
	/// A list of WaveMarkers
	/// </summary>
	/// <example>
	/// WaveMarkerCollection waveMarkers = new WaveMarkerCollection();
	/// WaveMarker lastMarkerPassed = null;
	/// 
	/// // Add markers at various poisitions.
	/// waveMarkers.Add(new WaveMarker(100));
	/// waveMarkers.Add(new WaveMarker(2000));
	/// waveMarkers.Add(new WaveMarker(0));
	/// waveMarkers.Add(new WaveMarker(30000));
	/// waveMarkers.Add(new WaveMarker(3000000));
	///
	/// // Note that the waveMarkers will be kept in Position order.
	/// foreach(WaveMarker marker in waveMarkers)
	/// {
	///		Console.WriteLine("Position {0}", marker.Position);
	///	}
	///	
	///	// Move a marker.
	///	waveMarkers[1].Position = 200000;
	///	
	///	// Note that the waveMarkers will be kept in Position order.
	///foreach(WaveMarker marker in waveMarkers)
	///{
	///		Console.WriteLine("Position {0}", marker.Position);
	///}
	///	
	///	// Iterate through the positions along a simulated player.
	///	for(int position = 0; position < 1000000; position += 1000)
	///	{
	///		// Step back through the waveMarkers to find the last one we passed,
	///		// stopping either when we find a passed one, or we've checked the
	///		// whole lot.
	///		for(int i = waveMarkers.Count-1; i >= 0; i--)
	///		{
	///			// Have we passed this marker?
	///			if( position >= waveMarkers[i].Position )
	///			{
	///				// Is this a new one?
	///				if( waveMarkers[i] != lastMarkerPassed )
	///				{
	///					// Bingo. Tell us about it.
	///					Console.WriteLine("Position {0}: Just passed marker at {1}", position, waveMarkers[i].Position);
	///				}
	///				
	///				lastMarkerPassed = waveMarkers[i];
	///				break;
	///			}
	///		}
	///	} 
	/// 
	/// </example>
	public class WaveMarkerCollection : CollectionBase
	{
		/// <summary>
		///  A waveMarker is about to be added to the collection.
		/// </summary>
		public event EventHandler MarkerAdding;
		
		/// <summary>
		///  A waveMarker was added to the collection.
		/// </summary>
		public event EventHandler MarkerAdded;
		
		/// <summary>
		///  A waveMarker is about to be removed from the collection.
		/// </summary>
		public event EventHandler MarkerRemoving;
		
		/// <summary>
		///  A waveMarker was removed from the collection.
		/// </summary>
		public event EventHandler MarkerRemoved;
		
		/// <summary>
		///  Creates an empty collection.
		/// </summary>
		public WaveMarkerCollection()
		{
		}
		
		/// <summary>
		///  Creates an collection from another collection. Can be used to simulate 
		///  array slicing.
		/// </summary>
		/// <param name="collection">The elements to copy into the collection.
		/// </param>
		public WaveMarkerCollection( ICollection collection )
		{
			// Each element goes through Add, so it is placed in sorted order, raises both adding
			// events and gets its PositionChanged handler.
			AddRange(collection);
		}
		
		/// <summary>
		///  Adds a waveMarker to the collection.
		/// </summary>
		/// <param name="waveMarker">The waveMarker to add.</param>
		/// <returns>The index it was added to.</returns>
		public int Add(WaveMarker waveMarker)
		{
			// Find the place to put it.
			int index = 0;
			// The new marker goes just after the last marker with a smaller Position. With
			// positions 0, 100, 2000, adding 100 gives index 1, so it lands before the existing
			// 100. The whole list is scanned, so each Add costs O(n).
			for(int i=0; i < this.Count; ++i)
			{
				// We want markers sorted by ascending time order.
				if(this[i].Position < waveMarker.Position)
				{
					index = i+1;
				}
			}
			
			// Adding handlers get the index the marker is about to take, before the list changes.
			if(MarkerAdding != null)
				MarkerAdding(this, new CollectionAlteredEventArgs(waveMarker, index));
			
			// Insert is done directly on InnerList so the sorted index chosen above is kept.
			InnerList.Insert(index, waveMarker);
			
			if(MarkerAdded != null)
				MarkerAdded(this, new CollectionAlteredEventArgs(waveMarker, index));
			
			// Listen for changes to its position.
			waveMarker.PositionChanged += 
				new EventHandler(waveMarker_PositionChanged);
				
			// This index is only correct until the next Add, Remove or position change re-orders
			// the list.
			return index;
		}
		
		/// <summary>
		///  Adds multiple waveMarkers to the collection.
		/// </summary>
		/// <param name="c">The waveMarkers to add.</param>
		public void AddRange(ICollection c)
		{
			// The foreach cast throws InvalidCastException on the first element that is not a
			// WaveMarker. Elements added before it stay in the collection.
			foreach(WaveMarker waveMarker in c)
			{
				this.Add(waveMarker);
			}
		}
		
		/// <summary>
		///  Removes a waveMarker from the collection.
		/// </summary>
		/// <param name="waveMarker">The waveMarker to remove.</param>
		public void Remove(WaveMarker waveMarker)
		{
			// IndexOf returns -1 for a marker that is not present, and the indexer then throws for
			// that index.
			RemoveAt(IndexOf(waveMarker));
		}
		
		/// <summary>
		///  Removes a waveMarker from the collection.
		/// </summary>
		/// <param name="index">The index of the waveMarker to remove.</param>
		public new void RemoveAt(int index)
		{
			// The marker is read first so the events and the unsubscribe below still have it after
			// it leaves the list.
			WaveMarker waveMarker = this[index];
			
			if(MarkerRemoving != null)
				MarkerRemoving(this, new CollectionAlteredEventArgs(waveMarker, index));

			InnerList.RemoveAt(index);

			// Unsubscribing stops a removed marker from re-sorting a list it no longer belongs to.
			waveMarker.PositionChanged -=
				new EventHandler(waveMarker_PositionChanged);

			if(MarkerRemoved != null)
				MarkerRemoved(this, new CollectionAlteredEventArgs(waveMarker, index));
		}

		/// <summary>
		///  Removes all waveMarkers from the collection.
		/// </summary>
		public new void Clear()
		{
			// Removing from the end keeps every remaining index valid. Each marker still raises
			// the removal events and is unsubscribed, which a plain InnerList.Clear would skip.
			while(this.Count > 0)
			{
				RemoveAt(this.Count-1);
			}
		}
		
		/// <summary>
		///  Retrieves the waveMarker at the given index.
		/// </summary>
		/// <value>The index of the waveMarker.</value>
		public WaveMarker this[int index]
		{
			// This indexer has no setter, so callers cannot put a marker at an index without going
			// through Add.
			get{ return( (WaveMarker) InnerList[index] ); }
		}
		
		/// <summary>
		///  Returns the index of the given waveMarker.
		/// </summary>
		/// <param name="waveMarker">The waveMarker to search for.</param>
		/// <returns>The 0 based index of the waveMarker, or -1 if it was not
		/// found.</returns>
		public int IndexOf(WaveMarker waveMarker)
		{
			return InnerList.IndexOf(waveMarker);		
		}
		
		/// <summary>
		///  Determines whether a given waveMarker is in the collection.
		/// </summary>
		/// <param name="waveMarker">The waveMarker to search for.</param>
		/// <returns>True if the waveMarker is in the collection.</returns>
		public bool Contains(WaveMarker waveMarker)
		{
			return InnerList.Contains(waveMarker);
		}
		
		/// <summary>
		/// Copies the waveMarkers to a new array.
		/// </summary>
		/// <returns>A new WaveMarker[].</returns>
		public WaveMarker[] ToArray()
		{
			// This copies only the references, so the array and the collection share the same
			// WaveMarker objects.
			return (WaveMarker[])InnerList.ToArray(typeof(WaveMarker));
		}
		
		/// <summary>
		/// Creates a duplicate of this collection
		/// </summary>
		/// <returns>A new collection containing the same WaveMarker instances as
		/// this one.</returns>
		public WaveMarkerCollection Clone()
		{
			// The copy is built through Add, so it subscribes to the same markers. Moving one
			// marker re-sorts both collections.
			return new WaveMarkerCollection(InnerList);
		}
		
		/// <summary>
		///  Called when a waveMarker in the collection changes position.
		///  Causes us to re-sort the list.
		/// </summary>
		/// <param name="sender">The WaveMarker</param>
		/// <param name="e">Unused</param>
		private void waveMarker_PositionChanged(object sender, EventArgs e)
		{			
			// ArrayList.Sort uses the default comparer, so WaveMarker must implement IComparable.
			// The sort is not stable and raises no collection events.
			InnerList.Sort();
		}
	} // class WaveMarkerCollection

	/// <summary>
	/// The marker that a WaveMarkerCollection event is about, and its index in the collection.
	/// </summary>
	public class CollectionAlteredEventArgs : EventArgs
	{
		private WaveMarker waveMarker;
		private int index;

		public CollectionAlteredEventArgs(WaveMarker waveMarker, int index)
		{
			this.waveMarker = waveMarker;
			this.index = index;
		}

		public WaveMarker WaveMarker
		{
			get { return waveMarker; }
		}

		public int Index
		{
			get { return index; }
		}
	} // class CollectionAlteredEventArgs
} // namespace EditVoicepack
