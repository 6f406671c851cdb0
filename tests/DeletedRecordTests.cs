/*
 * Tests the collections that keep deleted records so that their ids can be given out again. For
 * groups, adding a parent records its whole subtree with children ahead of their parent, and
 * sorting orders the records by id text so that BinarySearch works. ReuseGuidId hands out the
 * lowest id and removes it, or gives a new one when the collection is empty. Reading ReusableId on
 * deleted callsigns returns the newest id first. The live callsign collection finds callsigns by
 * id.
 */
using System;
using Xunit;

namespace EditVoicepack.Tests
{
	public class DeletedRecordTests
	{
		[Fact]
		public void DeletedGroupsListChildrenFirstAndReuseTheLowestId()
		{
			Group parent = new Group();
			Group child = new Group();
			Group grandchild = new Group();
			Group second = new Group();
			parent.Items.Add(child);
			child.Items.Add(grandchild);
			parent.Items.Add(second);
			DeletedGroupCollection deleted = new DeletedGroupCollection();

			deleted.Add(parent);

			// Expected depth-first order: grandchild, then child, then the second child, and the
			// parent last.
			Assert.Equal(new GuidId[] { grandchild.GuidId, child.GuidId, second.GuidId, parent.GuidId },
				Array.ConvertAll(deleted.ToArray(), delegate(DeletedGroup d) { return d.GuidId; }));
			deleted.Sort();
			for (int i = 1; i < deleted.Count; i++)
				Assert.True(deleted[i - 1].GuidIdText.CompareTo(deleted[i].GuidIdText) < 0);
			Assert.Equal(child.GuidId, deleted[deleted.BinarySearch(child.GuidId)].GuidId);
			// An id that was never added gives a negative result, in the manner of
			// Array.BinarySearch.
			Assert.True(deleted.BinarySearch(GuidId.NewGuid()) < 0);

			GuidId lowest = deleted[0].GuidId;
			Assert.Equal(lowest, deleted.ReuseGuidId());
			// Of the four records, three remain once the reused one is gone.
			Assert.Equal(3, deleted.Count);
			Assert.True(deleted.BinarySearch(lowest) < 0);
			GuidId fresh = new DeletedGroupCollection().ReuseGuidId();
			Assert.NotEqual(Guid.Empty, fresh.Guid);
		}

		[Fact]
		public void CallsignCollectionsFindAndReuseIds()
		{
			DeletedDiviatingCallsignCollection deleted = new DeletedDiviatingCallsignCollection();
			Guid older = Guid.NewGuid(), newer = Guid.NewGuid();
			deleted.Add(new DeletedDiviatingCallsign(older));
			deleted.Add(new DeletedDiviatingCallsign(newer));
			// Ids come back newest first. A third read finds nothing left, leaves the collection
			// empty, and gives an id different from the last one reused.
			Assert.Equal(newer, deleted.ReusableId);
			Assert.Equal(older, deleted.ReusableId);
			Guid fresh = deleted.ReusableId;
			Assert.NotEqual(older, fresh);
			Assert.Empty(deleted);

			DiviatingCallsignCollection callsigns = new DiviatingCallsignCollection();
			DiviatingCallsign brit = new DiviatingCallsign("Brit Air", "Speedbird");
			callsigns.Add(new DiviatingCallsign("Foo Air", "Foo"));
			callsigns.Add(brit);
			Assert.Same(brit, callsigns[brit.Id]);
			Assert.Null(callsigns[Guid.NewGuid()]);
		}
	}
}
