using System.Collections.Generic;

namespace Teldera.UI.Framework
{
	/// <summary>
	/// Provides an interface for the controller for a part of an MVC implementation
	/// </summary>
	public interface IController : System.IDisposable
	{
		/// <summary>
		/// Gets the human-readable identifying name of this controller
		/// </summary>
		string Name { get; }

		/// <summary>
		/// Gets the controllers this one is dependent on
		/// </summary>
		IEnumerable<string> DependencyControllers { get; }

		/// <summary>
		/// Initializes the controller with models and views and other controllers (All of these can
		/// be null, depending on the implementation)
		/// </summary>
		/// <param name="model">Model to use</param>
		/// <param name="view">View to use</param>
		/// <param name="controllers">All of the controllers, including this one</param>
		void Init(Model model, View view, IDictionary<string, IController> controllers);
	}
}
