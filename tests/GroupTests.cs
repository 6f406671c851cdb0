/*
 * Tests the group tree in five areas. The first is how included states spread through exclusive
 * parents and down to the modifications a group lists. The second is how the tree comes through
 * XML serialization and the flat form. The third is how paths and custom groups are found by id
 * and by identifier prefix. The last two are what Clone copies and what it leaves behind.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace EditVoicepack.Tests
{
	public class GroupTests
	{
		static Group NewGroup(string name, string identifierPrefix)
		{
			Group g = new Group();
			g.Name = name;
			g.IdentifierPrefix = identifierPrefix;
			return g;
		}

		[Fact]
		public void ExclusiveParentExcludesTheSiblingsOfASwitchedOnChild()
		{
			Group parent = NewGroup("Regions", null);
			parent.ChildNodesExclusive = true;
			Group europe = NewGroup("Europe", null);
			Group asia = NewGroup("Asia", null);
			parent.Items.Add(europe);
			parent.Items.Add(asia);

			// Switching one child of an exclusive parent to Included turns its sibling to
			// Excluded.
			europe.IncludedState = IncludedStates.Included;

			Assert.Equal(IncludedStates.Excluded, asia.IncludedState);
			Assert.False(asia.IsIncluded);
			Assert.True(europe.IsIncluded);
			// IsIncluded of a child depends on its parent as well as on its own state, so
			// excluding the parent makes Europe count as not included.
			parent.IncludedState = IncludedStates.Excluded;
			Assert.False(europe.IsIncluded);
		}

		[Fact]
		public void IncludeStateChangeReachesTheGroupsModifications()
		{
			Group group = NewGroup("Airlines", "AIRLINE");
			Modification m = new Modification();
			m.Identifier = "AIRLINE FOO";
			m.GroupReferences.Add(new GroupReference(group));
			// The modification is listed in group.Modifications, which is what lets a state change
			// on the group reach it.
			group.Modifications.Add(m);
			int raised = 0;
			m.IncludeStateChanged += delegate(object sender) { Assert.Same(m, sender); raised++; };

			// Each change of the group's state raises the event once on the modification, with the
			// modification as sender. The handler counts the calls.
			group.IncludedState = IncludedStates.Excluded;
			Assert.Equal(1, raised);
			Assert.False(m.IsIncluded);

			// Back to Default, the modification counts as included again.
			group.IncludedState = IncludedStates.Default;
			Assert.Equal(2, raised);
			Assert.True(m.IsIncluded);

			// An explicit state of the modification wins over its group
			m.IncludedState = IncludedStates.Excluded;
			Assert.Equal(3, raised);
			Assert.False(m.IsIncluded);
		}

		[Fact]
		public void IncludedGroupsReadBackAndFlatten()
		{
			GroupsRoot root = new GroupsRoot();
			Group regions = NewGroup("Regions", null);
			regions.ChildNodesExclusive = true;
			Group north = NewGroup("North", null);
			root.Items.Add(regions);
			regions.Items.Add(north);
			regions.Items.Add(NewGroup("South", null));
			// Including North under the exclusive Regions should leave South Excluded.
			regions.IncludedState = IncludedStates.Included;
			north.IncludedState = IncludedStates.Included;
			Assert.True(north.IsIncluded);

			XmlSerializer xs = new XmlSerializer(typeof(GroupsRoot));
			StringWriter text = new StringWriter();
			xs.Serialize(text, root);
			GroupsRoot read = (GroupsRoot)xs.Deserialize(new StringReader(text.ToString()));

			Assert.Equal(IncludedStates.Included, read[0].IncludedState);
			Assert.Equal(IncludedStates.Included, read[0][0].IncludedState);
			// South was never set by the test. It took Excluded when North was included, and that
			// state comes through the round trip.
			Assert.Equal(IncludedStates.Excluded, read[0][1].IncludedState);
			Assert.True(read[0][0].IsIncluded);

			// The flat form keeps the group together with the id of its parent in place of the
			// tree link.
			GroupFlatSerializable flat = new GroupFlatSerializable(north);
			Assert.Equal(north.GuidId, flat.Group.GuidId);
			Assert.Equal(regions.GuidId, flat.ParentId);
		}

		[Fact]
		public void PathToGroupAndMatchingCustomGroup()
		{
			GroupsRoot root = new GroupsRoot();
			Group other = NewGroup("Other", null);
			other.Items.Add(NewGroup("Other child", "AIRPORT"));
			Group a = NewGroup("A", null);
			Group b = NewGroup("B", null);
			Group c = NewGroup("C", "AIRLINE");
			root.Items.Add(other);
			root.Items.Add(a);
			a.Items.Add(b);
			b.Items.Add(c);
			root.Items.Add(NewGroup("Phraseology", "SPECIAL"));

			// The path runs from the top-level group down to the target itself. An unknown id
			// gives an empty path.
			Assert.Equal(new Group[] { a, b, c }, root.Items.GetPathToGroup(c.GuidId));
			Assert.Empty(root.Items.GetPathToGroup(GuidId.NewGuid()));
			Assert.Same(b, c.Parent);

			// Matching ignores case, and finds the AIRLINE group although it is nested two levels
			// deep.
			Assert.Same(c, root.LocateMatchingCustomGroup("airline foo"));
			// Expected results: GREETING resolves to the SPECIAL group although it carries no
			// prefix, and AIRPORT EGLL resolves to the nested child with prefix AIRPORT. AC_MODEL
			// 737 gives null, since no group has that prefix.
			Assert.Equal("Phraseology", root.LocateMatchingCustomGroup("GREETING").Name);
			Assert.Equal("Other child", root.LocateMatchingCustomGroup("AIRPORT EGLL").Name);
			Assert.Null(root.LocateMatchingCustomGroup("AC_MODEL 737"));
		}

		[Fact]
		public void CloneKeepsTheTreeButNotTheModifications()
		{
			Group parent = NewGroup("Parent", null);
			Group g = NewGroup("Airlines", "AIRLINE");
			g.Comment = "All airlines";
			parent.Items.Add(g);
			Group europe = NewGroup("Europe", null);
			g.Items.Add(europe);
			europe.Items.Add(NewGroup("France", null));
			europe.IncludedState = IncludedStates.Included;
			europe.Timestamp = new DateTime(2021, 7, 8, 9, 10, 11, DateTimeKind.Utc);
			g.IncludedState = IncludedStates.Excluded;
			g.Modifications.Add(new Modification());

			// The clone is expected to keep the id, name, comment, prefix, state and timestamp,
			// and to copy the child groups deeply with their own states. It points at the same
			// parent but is not added to that parent's items, and the group's modifications are
			// not carried over.
			Group clone = (Group)g.Clone();

			Assert.NotSame(g, clone);
			Assert.Equal(g.GuidId, clone.GuidId);
			Assert.Equal("Airlines", clone.Name);
			Assert.Equal("All airlines", clone.Comment);
			Assert.Equal("AIRLINE", clone.IdentifierPrefix);
			Assert.Equal(IncludedStates.Excluded, clone.IncludedState);
			Assert.Equal(g.TimestampText, clone.TimestampText);
			Assert.Same(parent, clone.Parent);
			// The parent still holds only the original group.
			Assert.Equal(1, parent.Count);
			Assert.Equal("Europe", clone[0].Name);
			// The cloned children point at the clone, not at the original group.
			Assert.Same(clone, clone[0].Parent);
			Assert.Equal(IncludedStates.Included, clone[0].IncludedState);
			Assert.Equal(europe.Timestamp, clone[0].Timestamp);
			Assert.Equal("France", clone[0][0].Name);
			Assert.Equal(0, clone.Modifications.Count);
		}
	}
}
