/*
 * Serializable observable collection of ContextGesture; the protected constructor lets
 * deserialization rebuild the items through the base class.
 */
using System;
using System.Runtime.Serialization;

#nullable enable

namespace Braveren.AppFramework.WPF {
    [Serializable()]
    public class ContextGestureList : SerializableObservableCollection<ContextGesture> {

        public ContextGestureList() : base() {
        }


        protected ContextGestureList(SerializationInfo info, StreamingContext context) : base(info, context) {
        }
    }
}
