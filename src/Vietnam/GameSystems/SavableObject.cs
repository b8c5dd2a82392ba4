using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vietnam.GameSystems
{
    public abstract class SavableObjectData
    {
        public SavableObjectType ObjectType;

        protected SavableObjectData()
        {
        }
    }

    /// <summary>
    /// This object stores a reference to another SavableObject for serialization.
    /// SavableObject's contain other SavableObject's inside of them.
    /// It wouldn't be very useful to serialize two savable objects independently
    /// and then attempt to reconstitute their relationship.
    /// 
    /// So when an object contains another reference, it should use a SavableObjectReference
    /// to store a handle to the referenced object.
    /// </summary>
    public class SavableObjectReference
    {
        /// <summary>
        /// Position of the referenced object in the saved list, or -1 when not yet resolved.
        /// </summary>
        public int Index;

        public SavableObjectReference()
        {
            Index = -1;
        }

        /// <summary>
        /// Finds the first entry equal to ReferencedObject using a linear search. Throws
        /// InvalidOperationException if it is absent.
        /// </summary>
        public SavableObjectReference(SavableObject ReferencedObject, List<SavableObject> AllSavedObjects)
        {
            Index = -1;
            for ( int i=0; i<AllSavedObjects.Count; i++ )
            {
                if ( ReferencedObject == AllSavedObjects[i] )
                {
                    Index = i;
                    break;
                }
            }

            if ( Index < 0 )
            {
                throw new InvalidOperationException("Saved object " + ReferencedObject + " was not in objects list");
            }
        }

        /// <summary>
        /// Index is a position in the saved list, so the loaded list must hold the same objects in
        /// the same order.
        /// </summary>
        public SavableObject GetObject(List<SavableObject> AlLoadedObjects)
        {
            if ( AlLoadedObjects.Count > Index)
            {
                return AlLoadedObjects[Index];
            }
            throw new InvalidOperationException("List was smaller than we expected when loading");
        }
    }

    public abstract class SavableObject : MonoBehaviour
    {
        /// <summary>
        ///  Create the correct SavableObjectData type for this particular SavableObject.
        /// </summary>
        protected abstract SavableObjectData CreateSavableData();

        protected SavableObject()
        {
        }

        public SavableObjectData SaveData { get; private set; }

        public void InitializeSavableData(SavableObjectType ObjectType)
        {
            // The data object must exist before PopulateInitialSavableData writes ObjectType into
            // it.
            SaveData = CreateSavableData();
            PopulateInitialSavableData(ObjectType);
        }

        /// <summary>
        /// The load path skips PopulateInitialSavableData, so ObjectType comes from the stored data
        /// as it is.
        /// </summary>
        public virtual void InitializeFromSavableData(SavableObjectData SaveData)
        {
            this.SaveData = SaveData;
        }

        public virtual void OnPostLoad(List<SavableObject> AllLoadedObjects)
        {
        }

        public virtual void OnPreSave(List<SavableObject> AllSavedObjects)
        {
        }

        protected virtual void PopulateInitialSavableData(SavableObjectType ObjectType)
        {
            SaveData.ObjectType = ObjectType;
        }
    }

}
