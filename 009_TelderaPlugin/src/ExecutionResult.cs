namespace Teldera.Plugin
{
    /// <summary>
    /// Represents an execution step
    /// </summary>
    public class ExecutionResult
    {
        #region Variables

        /// <summary>
        /// Both fields are readonly and set only in the constructors, so a result never changes
        /// after it is created.
        /// </summary>
        private readonly bool _succeeded;
        private readonly string _description;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new ExecutionStep without defined description. 
        /// The description of the execution step informs about the current 
        /// execution status of the step.
        /// </summary>
        /// <param name="succeeded">Tells if the execution step has succeded or failed.</param>
        public ExecutionResult(bool succeeded)
        {
            // Description is left null here, so callers reading Description must handle a missing
            // message.
            _succeeded = succeeded;
        }

        /// <summary>
        /// Initialize a new ExecutionStep with a defined description.
        /// The description of the execution step informs about the current
        /// execution status of the step.
        /// </summary>
        public ExecutionResult(bool succeeded, string description)
        {
            _succeeded = succeeded;
            // The description is stored as given; null or empty is accepted and not checked.
            _description = description;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Retrieves if the execution step has succeded or failed.
        /// </summary>
        public bool Succeeded
        {
            get { return _succeeded; }
        }
        /// <summary>
        /// Retrieves the current description of the execution step.
        /// </summary>
        public string Description
        {
            get { return _description; }
        }

        #endregion
    }
}
