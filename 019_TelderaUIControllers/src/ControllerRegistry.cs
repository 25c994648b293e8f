namespace Teldera.UI.Controllers
{
    using Teldera.UI.Controllers.PageModule;

    /// <summary>
    /// The names under which the controllers are registered, for callers that look them up.
    /// </summary>
    public static class ControllerRegistry
    {
        /// <summary>
        /// Controller names; each equals the NAME of its controller.
        /// </summary>
        public static class Names
        {
            public const string ClosureController = Teldera.UI.Controllers.ClosureController.NAME;
            public const string PageController = Teldera.UI.Controllers.PageModule.PageController.NAME;
            public const string ItemsTabController = Teldera.UI.Controllers.ItemsTabController.NAME;
            public const string HomePageItemsController = Teldera.UI.Controllers.HomePageItemsController.NAME;
        }
    }
}
