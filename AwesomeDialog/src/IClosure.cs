#pragma warning disable 1591


namespace Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces
{
	[global::Android.Runtime.Register ("com/awesomedialog/drarelio/awesomedialoglibrary/interfaces/Closure", "", "Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces.IClosureInvoker")]
	public partial interface IClosure : global::Android.Runtime.IJavaObject, global::System.IDisposable
	{
		/// <summary>
		/// The JNI signature "()V" means no arguments and a void return, with the handler supplied
		/// by IClosureInvoker.
		/// </summary>
		[global::Android.Runtime.Register ("exec", "()V", "GetExecHandler:Com.Awesomedialog.Drarelio.Awesomedialoglibrary.Interfaces.IClosureInvoker, AwesomeDialog")]
		void Exec ();

	}
}
