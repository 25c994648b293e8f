using System.Collections.Generic;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// Base of the controllers: a name, the names of the controllers it depends on (they are
	/// initialized first), and the model and view it receives in Init.
	/// </summary>
	public abstract class BaseController : IController
	{
		private readonly string name;

		private readonly string[] dependencyControllers;

		protected BaseController(string name, params string[] dependencyControllers)
		{
			this.name = name;
			this.dependencyControllers = dependencyControllers ?? new string[0];
		}

		public string Name
		{
			get { return this.name; }
		}

		public IEnumerable<string> DependencyControllers
		{
			get { return this.dependencyControllers; }
		}

		public Model Model { get; private set; }

		public View View { get; private set; }

		public bool Disposed { get; private set; }

		public virtual void Init(Model model, View view, IDictionary<string, IController> controllers)
		{
			this.Model = model;
			this.View = view;
		}

		public virtual void Dispose()
		{
			this.Disposed = true;
		}
	}
}
