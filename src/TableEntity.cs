using System;


namespace AlphaControlAgent
{
    /// <summary>
    /// Minimal entity base holding keys, ETag and Timestamp; it does no storage work itself.
    /// </summary>
    public class TableEntity
    {
        #region Constructors and Destructors
        public TableEntity() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="TableEntity" /> class.
        /// </summary>
        /// <param name="partitionKey">The partition key.</param>
        /// <param name="rowKey">The row key.</param>
        public TableEntity(string partitionKey, string rowKey)
        {
            this.PartitionKey = partitionKey;
            this.RowKey = rowKey;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets ETag of the entity.
        /// </summary>
        public string ETag { get; set; }

        /// <summary>
        /// Gets or sets the service Timestamp value.
        /// </summary>
        public DateTimeOffset Timestamp { get; set; }

        /// <summary>
        /// Gets or sets the entity's PartitionKey.
        /// </summary>
        public string PartitionKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the entity's RowKey.
        /// </summary>
        public string RowKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether CompiledSerializers are Disabled. 
        /// </summary>
        public static bool DisableCompiledSerializers
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether PropertyResolverCache is Disabled. 
        /// </summary>
        public static bool DisablePropertyResolverCache
        {
            get;
            set;
        }

        #endregion    
    }
}
