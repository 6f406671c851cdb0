/*
 * Holds the child groups of one parent, setting each added group's Parent and counting how many of
 * them report a validation error. It listens to each child's ValidationStateChanged and raises its
 * own event only when that count goes from zero to one or back to zero, so a change reaches the
 * parent without firing once for every child. GetPathToGroup, AddToFlatGroupArray and
 * ResetDeserializedTimestamps recurse through each group's Items, so they cover the whole subtree.
 */
using System;
using System.Collections;

namespace EditVoicepack
{
    public class Groups : IEnumerable, ICloneable
    {
        public Groups()
        {
		}

        private Group parent;
        public Group Parent
        {
            get
            {
                return parent;
            }
            set
            {
                parent = value;
            }
        }

        public void Add(Group group)
        {
            // The child takes the collection's Parent, which is null on a fresh Groups such as the
            // one Clone builds.
            group.Parent = Parent;

            if (group.ValidationError)
            {
                AddValidationError();
            }

            group.ValidationStateChanged += new ValidationStateChangedDelegate(OnValidationStateChanged);

            this.list.Add(group);
        }

        public void Add(object group)
        {
            Add((Group)group);
        }

        public IEnumerator GetEnumerator()
        {
            return list.GetEnumerator();
        }

        public void Remove(Group group)
        {
            // Unsubscribing with a new delegate works because delegates for the same method and
            // target compare equal.
            group.ValidationStateChanged -= new ValidationStateChangedDelegate(OnValidationStateChanged);                

            if (group.ValidationError)
            {
                RemoveValidationError();
            }

            list.Remove(group);
        }

        public void Clear()
        {
            // Removes through Remove so that every group is unsubscribed and any error it reported
            // is uncounted.
            while (Count > 0)
            {
                Remove(this[0]);
            }
        }

        protected ArrayList list = new ArrayList();

        public int Count
        {
            get
            {
                return list.Count;
            }
        }

        public Group this[int index]
        {
            get
            {
                return (Group)list[index];
            }
        }

        public Group[] GetPathToGroup(GuidId guidId)
        {
            ArrayList result = new ArrayList();

            GetPathToGroup(result, guidId);

            return (Group[])result.ToArray(typeof(Group));
        }

        /// <summary>
        /// A depth-first search that keeps the current path in result: each group is appended, kept
        /// if it matches or if its subtree added something, and removed otherwise. For A containing
        /// B containing C, searching for C gives A, B, C, and an unknown id gives an empty array.
        /// </summary>
        private void GetPathToGroup(ArrayList result, GuidId guidId)
        {
            foreach (Group group in this)
            {
                result.Add(group);

                if (group.GuidId.Equals(guidId))
                {
                    return;
                }

                int oldCount = result.Count;

                group.Items.GetPathToGroup(result, guidId);

            	if( oldCount < result.Count ) 
                {
                    return;
                }
                else
                {
                    result.Remove(group);
                }
            }
        }

        int validationErrorCount = 0;

        private void OnValidationStateChanged(object sender)
        {
            Group group = (Group)sender;

            if (group.ValidationError)
            {
                AddValidationError();
            }
            else
            {
                RemoveValidationError();
            }
        }

        private void AddValidationError()
        {
            validationErrorCount++;
            // The event fires only on the change from no errors to one error, not on any further
            // errors.
            if (validationErrorCount == 1)
                if (ValidationStateChanged != null)
                    ValidationStateChanged(this);
        }

        private void RemoveValidationError()
        {
            validationErrorCount--;
            if (validationErrorCount == 0)
                if (ValidationStateChanged != null)
                    ValidationStateChanged(this);
        }

        public bool ValidationError
        {
            get
            {
                return validationErrorCount > 0;
            }
        }

        public event ValidationStateChangedDelegate ValidationStateChanged;

        internal void AddToFlatGroupArray(ArrayList list)
        {
            foreach (Group group in this)
            {
                // Pre-order, so each parent is written before its descendants.
                list.Add(new GroupFlatSerializable(group));

                group.Items.AddToFlatGroupArray(list);
            }
        }

        internal void ResetDeserializedTimestamps()
        {
            foreach (Group group in this)
            {
                group.ResetDeserializedTimestamp();
                group.Items.ResetDeserializedTimestamps();
            }
        }

        public object Clone()
        {
            Groups clone = new Groups();

            foreach (Group group in this)
            {
               clone.Add(group.Clone());
            }

            return clone;
        }
    }
}
