namespace Torverex.Sympholight.RedisKeyValueStore.Redis
{
    using System;

    using Torverex.Contracts.Internal.KeyValueStore;

    /// <summary>
    /// Represents a Redis repository.
    /// </summary>
    public class RedisRepositoryAccessor : IStoredRepositoryAccessor
    {
        #region Fields

        /// <summary>
        /// All script calls go through this store; the accessor holds no other state, so one
        /// instance may serve any number of repositories.
        /// </summary>
        private readonly IDataStore connection;

        #endregion // Fields

        #region Construction

        /// <summary>
        /// Creates a <see cref="RedisRepositoryAccessor" /> instance that gains access to the underlying data store via
        /// the specified <paramref name="dataStore" /> instance.
        /// </summary>
        public RedisRepositoryAccessor
        (
            IDataStore dataStore
        )
        {
            // Rejecting null here means every method below can call the store without checking it.
            if ( dataStore == null ) {
                throw new ArgumentNullException(
                    "dataStore" );
            }

            this.connection = dataStore;
        }

        #endregion // Construction

        #region Public Methods

        /// <summary>
        /// Creates an object with the specified type and identifier in the repository.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="type">Identifies the type of object.</param>
        /// <param name="objectIdentifier">Identifies an object within a repository.</param>
        /// <remarks>
        /// <para>
        /// It is possible that the object and/or its properties are already been committed to the underlying
        /// store, in which they will not be created. This method creates a blank object.
        /// </para>
        /// <para>
        /// Only individual properties sets can be added to the object after this method is called.
        /// </para>
        /// </remarks>
        public void CreateObject
        (
            String repositoryIdentifier ,
            String type ,
            String objectIdentifier
        )
        {
            // The anonymous object's member names (r, t, i) are the names the script receives its
            // arguments by, so renaming a member changes what the script sees.
            this.connection.ExecuteScript(
                Constants.CreateObjectScript ,
                new
                {
                    r = repositoryIdentifier ,
                    t = type ,
                    i = objectIdentifier
                } );
        }

        /// <summary>
        /// Deletes the specified object from the repository.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Names the object to be deleted.</param>
        public void DeleteObject
        (
            String repositoryIdentifier ,
            String objectIdentifier
        )
        {
            // Uses the same short argument names as the other calls: r for the repository and i
            // for the object.
            this.connection.ExecuteScript(
                Constants.DeleteObjectScript ,
                new
                {
                    r = repositoryIdentifier ,
                    i = objectIdentifier
                } );
        }

        /// <summary>
        /// Deletes all objects within the repository.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        public void DeleteAllObjects
        (
            String repositoryIdentifier
        )
        {
            // Only the repository identifier is passed, so the script alone decides which objects
            // belong to that repository.
            this.connection.ExecuteScript (
                Constants.DeleteAllObjects,
                new {
                    r = repositoryIdentifier
                } );
        }

        /// <summary>
        /// Sets the value of the specified boolean property.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertyIdentifier">Identifies the property.</param>
        /// <param name="value">Boolean value of the property.</param>
        public void SetProperty
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertyIdentifier ,
            Boolean value
        )
        {
            // A boolean never travels as a value: each state has its own script, so the call
            // passes no v argument at all.
            if (value) {
                // The true case goes to the script named for one.
                this.connection.ExecuteScript (
                    Constants.SetOneBooleanScript,
                    new {
                        r = repositoryIdentifier,
                        o = objectIdentifier,
                        f = propertyNamespace,
                        n = propertyIdentifier
                    } );
            }
            else {
                // The false case goes to the script named for zero, with the same four arguments
                // as the true case.
                this.connection.ExecuteScript(
                    Constants.SetZeroBooleanScript,
                    new
                    {
                        r = repositoryIdentifier ,
                        o = objectIdentifier ,
                        f = propertyNamespace ,
                        n = propertyIdentifier
                    } );
            }
        }

        /// <summary>
        /// Sets the value of the specified string property.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertyIdentifier">Identifies the property.</param>
        /// <param name="value">String value of the property.</param>
        public void SetProperty
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertyIdentifier ,
            String value
        )
        {
            // The string goes through unchanged as v; what happens to a null string is left to the
            // store.
            this.connection.ExecuteScript(
                Constants.SetStringScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertyIdentifier ,
                    v = value
                } );
        }

        /// <summary>
        /// Sets the value of the specified binary property.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertyIdentifier">Identifies the property.</param>
        /// <param name="value">Binary value of the property.</param>
        public void SetProperty
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertyIdentifier ,
            Byte[] value
        )
        {
            // The byte array is handed over as it is; its contents are not copied or inspected
            // here.
            this.connection.ExecuteScript(
                Constants.SetBinaryScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertyIdentifier ,
                    v = value
                } );
        }

        /// <summary>
        /// Sets the value of the specified long property.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertyIdentifier">Identifies the property.</param>
        /// <param name="longValue">Long value of the property.</param>
        public void SetProperty
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertyIdentifier ,
            Int64 longValue
        )
        {
            // BitConverter writes the machine's byte order, which on .NET Framework on x86 or x64
            // is little-endian. For example, 1 becomes 01 00 00 00 00 00 00 00. Anything that
            // reads the value back has to use the same order.
            Byte[] value = BitConverter.GetBytes (
                longValue );

            // The long is always sent as exactly 8 bytes, never as decimal text.
            this.connection.ExecuteScript (
                Constants.SetLongScript,
                new {
                    r = repositoryIdentifier,
                    o = objectIdentifier,
                    f = propertyNamespace,
                    n = propertyIdentifier,
                    v = value
                } );
        }

        /// <summary>
        /// Sets the value of the specified double property.
        /// </summary>
        /// <param name="value">Double value of the property.</param>
        public void SetProperty
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertyIdentifier ,
            Double value
        )
        {
            // Unlike a long, a double is passed as the value itself, without turning it into bytes
            // first, so the store decides how it is written.
            this.connection.ExecuteScript(
               Constants.SetDoubleScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertyIdentifier ,
                    v = value
                } );
        }

        /// <summary>
        /// Deletes the specified property.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertyIdentifier">Identifies the property.</param>
        public void DeleteProperty
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertyIdentifier
        )
        {
            // Takes the same four arguments as a boolean set, but with no value, so the property
            // is named by repository, object, namespace and identifier alone.
            this.connection.ExecuteScript(
                Constants.DeletePropertyScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertyIdentifier
                } );
        }

        /// <summary>
        /// Adds a boolean value to the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="value">Boolean value to be added to the set of properties.</param>
        public void AddValueToPropertySet
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            Boolean value
        )
        {
            // Boolean set members follow the same rule as boolean properties: one script per state
            // and no v argument.
            if (value) {
                this.connection.ExecuteScript (
                    Constants.AddOneBooleanToSetScript,
                    new {
                        r = repositoryIdentifier,
                        o = objectIdentifier,
                        f = propertyNamespace,
                        n = propertySetIdentifier
                    } );
            }
            else {
                // This is the false branch, and the call differs from the true branch only in
                // which script it runs.
                this.connection.ExecuteScript (
                    Constants.AddZeroBooleanToSetScript,
                    new {
                        r = repositoryIdentifier,
                        o = objectIdentifier,
                        f = propertyNamespace,
                        n = propertySetIdentifier
                    } );
            }
        }

        /// <summary>
        /// Adds a string value to the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="value">String value to be added to the set of properties.</param>
        public void AddValueToPropertySet
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            String value
        )
        {
            // The argument n names a property set, not a single property, but uses the same
            // argument name as the single-property scripts.
            this.connection.ExecuteScript(
                Constants.AddStringToSetScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertySetIdentifier ,
                    v = value
                } );
        }

        /// <summary>
        /// Adds a long value to the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="longValue">Long value to be added to the set of properties.</param>
        public void AddValueToPropertySet (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            Int64 longValue)
        {
            // The 8-byte encoding must match the one SetProperty uses for longs, otherwise a value
            // added here could never be matched by RemoveValueFromPropertySet.
            Byte[] value = BitConverter.GetBytes (
                longValue );

            // Sends the 8-byte form of the long as v.
            this.connection.ExecuteScript(
                Constants.AddLongToSetScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertySetIdentifier ,
                    v = value
                } );
        }

        /// <summary>
        /// Adds a double value to the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="value">Double value to be added to the set of properties.</param>
        public void AddValueToPropertySet (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            Double value)
        {
            // Passes the double as it is, the same way SetProperty does.
            this.connection.ExecuteScript (
                Constants.AddDoubleToSetScript,
                new {
                    r = repositoryIdentifier,
                    o = objectIdentifier,
                    f = propertyNamespace,
                    n = propertySetIdentifier,
                    v = value
                } );
        }

        /// <summary>
        /// Adds a binary value to the specified set of properties.
        /// </summary>
        /// <param name="value">Binary value to be added to the set of properties.</param>
        public void AddValueToPropertySet
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            Byte[] value
        )
        {
            // The byte array goes through as v without any change.
            this.connection.ExecuteScript(
                Constants.AddBinaryToSetScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertySetIdentifier ,
                    v = value
                } );
        }

        /// <summary>
        /// Removes a boolean value from the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="value">Boolean value to be removed from the set of properties.</param>
        public void RemoveValueFromPropertySet
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            Boolean value
        )
        {
            // Removing a boolean picks the script by value, the same way adding one does.
            if (value) {
                this.connection.ExecuteScript (
                    Constants.RemoveOneBooleanFromSetScript,
                    new {
                        r = repositoryIdentifier,
                        o = objectIdentifier,
                        f = propertyNamespace,
                        n = propertySetIdentifier
                    } );
            }
            else {
                // This is the false branch, which runs the remove-zero script.
                this.connection.ExecuteScript (
                    Constants.RemoveZeroBooleanFromSetScript,
                    new {
                        r = repositoryIdentifier,
                        o = objectIdentifier,
                        f = propertyNamespace,
                        n = propertySetIdentifier
                    } );
            }
        }

        /// <summary>
        /// Removes a string value from the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="value">String value to be removed from the set of properties.</param>
        public void RemoveValueFromPropertySet
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            String value
        )
        {
            // To be removed, the string presumably has to be the same one that was added, since it
            // is passed exactly as given.
            this.connection.ExecuteScript(
                Constants.RemoveStringFromSetScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertySetIdentifier ,
                    v = value
                } );
        }

        /// <summary>
        /// Removes a long value from the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="longValue">Long value to be removed from the set of properties.</param>
        public void RemoveValueFromPropertySet (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            Int64 longValue)
        {
            // This has to produce the same 8 bytes AddValueToPropertySet produced for the same
            // long, or the removal will not find the member.
            Byte[] value = BitConverter.GetBytes (
                longValue );

            // Sends the 8-byte form as v.
            this.connection.ExecuteScript (
                Constants.RemoveLongFromSetScript,
                new {
                    r = repositoryIdentifier,
                    o = objectIdentifier,
                    f = propertyNamespace,
                    n = propertySetIdentifier,
                    v = value
                } );
        }

        /// <summary>
        /// Removes a double value from the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="value">Double value to be removed from the set of properties.</param>
        public void RemoveValueFromPropertySet (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            Double value)
        {
            // The double is passed the same way as in add, so the store compares values in the
            // form it wrote them.
            this.connection.ExecuteScript (
                Constants.RemoveDoubleFromSetScript,
                new {
                    r = repositoryIdentifier,
                    o = objectIdentifier,
                    f = propertyNamespace,
                    n = propertySetIdentifier,
                    v = value
                } );
        }

        /// <summary>
        /// Removes a binary value from the specified set of properties.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        /// <param name="objectIdentifier">Identifies the object being changed.</param>
        /// <param name="propertyNamespace">Identifies the property namespace.</param>
        /// <param name="propertySetIdentifier">Identifies a set of properties.</param>
        /// <param name="value">Binary value to be removed from the set of properties.</param>
        public void RemoveValueFromPropertySet
        (
            String repositoryIdentifier ,
            String objectIdentifier ,
            String propertyNamespace ,
            String propertySetIdentifier ,
            Byte[] value
        )
        {
            // The byte array is passed through unchanged.
            this.connection.ExecuteScript(
                Constants.RemoveBinaryFromSetScript ,
                new
                {
                    r = repositoryIdentifier ,
                    o = objectIdentifier ,
                    f = propertyNamespace ,
                    n = propertySetIdentifier ,
                    v = value
                } );
        }

        /// <summary>
        /// Commits all updated to the specified repository, generating notifications to subscribing observers.
        /// </summary>
        /// <param name="repositoryIdentifier">Identifies the repository.</param>
        public void Commit
        (
            String repositoryIdentifier
        )
        {
            // Commit and CommitAll run the same script. Passing a repository identifier limits the
            // commit to that repository.
            this.connection.ExecuteScript(
                Constants.CommitObjectScript ,
                new
                {
                    r = repositoryIdentifier
                } );
        }

        /// <summary>
        /// Commits all objects across all repositories.
        /// </summary>
        public void CommitAll() {
            // Here no arguments are passed at all. The only thing that tells this call apart from
            // Commit is that the script receives no repository identifier.
            this.connection.ExecuteScript(
                Constants.CommitObjectScript,
                null );
        }
        #endregion // Public Methods
    }
}
