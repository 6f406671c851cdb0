using System;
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

			europe.IncludedState = IncludedStates.Included;

			Assert.Equal(IncludedStates.Excluded, asia.IncludedState);
			Assert.False(asia.IsIncluded);
			Assert.True(europe.IsIncluded);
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
			group.Modifications.Add(m);
			int raised = 0;
			m.IncludeStateChanged += delegate(object sender) { Assert.Same(m, sender); raised++; };

			group.IncludedState = IncludedStates.Excluded;
			Assert.Equal(1, raised);
			Assert.False(m.IsIncluded);

			group.IncludedState = IncludedStates.Default;
			Assert.Equal(2, raised);
			Assert.True(m.IsIncluded);

			// An explicit state of the modification wins over its group
			m.IncludedState = IncludedStates.Excluded;
			Assert.Equal(3, raised);
			Assert.False(m.IsIncluded);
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

			Assert.Equal(new Group[] { a, b, c }, root.Items.GetPathToGroup(c.GuidId));
			Assert.Empty(root.Items.GetPathToGroup(GuidId.NewGuid()));
			Assert.Same(b, c.Parent);

			Assert.Same(c, root.LocateMatchingCustomGroup("airline foo"));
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
			g.Items.Add(NewGroup("Europe", null));
			g.IncludedState = IncludedStates.Excluded;
			g.Modifications.Add(new Modification());

			Group clone = (Group)g.Clone();

			Assert.NotSame(g, clone);
			Assert.Equal(g.GuidId, clone.GuidId);
			Assert.Equal("Airlines", clone.Name);
			Assert.Equal("All airlines", clone.Comment);
			Assert.Equal("AIRLINE", clone.IdentifierPrefix);
			Assert.Equal(IncludedStates.Excluded, clone.IncludedState);
			Assert.Equal(g.TimestampText, clone.TimestampText);
			Assert.Same(parent, clone.Parent);
			Assert.Equal(1, parent.Count);
			Assert.Equal("Europe", clone[0].Name);
			Assert.Same(clone, clone[0].Parent);
			Assert.Equal(0, clone.Modifications.Count);
		}
	}
}
