namespace Teldera.Plugin.DataSource.PelotonWellView
{
    /// <summary>
    /// Represents a thread-safe version of a Boolean type.
    /// </summary>
    public class BooleanObject
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="BooleanObject"/>
        /// class.
        /// </summary>
        public BooleanObject() { }

        /// <summary>
        /// Gets or sets the value of this <see cref="BooleanObject"/>.
        /// </summary>
        /// <value>The value of this <see cref="BooleanObject"/>.</value>
        public bool Value
        {
            get { return this.booleanValue; }
            set { this.booleanValue = value; }
        }


        /// <summary>
        /// Volatile makes each read see the latest write, but there is no compare-and-set, so a
        /// read followed by a write is not atomic.
        /// </summary>
        private volatile bool booleanValue = false;
    }
}
