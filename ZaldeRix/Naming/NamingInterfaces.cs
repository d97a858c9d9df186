namespace ZaldeRix.Naming
{
	/// <summary>
	/// One piece of a file name.
	/// </summary>
	public interface ITerm
	{
		/// <summary>
		/// Returns the text of the term for the page described by config.
		/// </summary>
		string Evaluate(Config config);

		/// <summary>
		/// true if the term has valid properties.
		/// </summary>
		bool Check();

		/// <summary>
		/// Creates a deep copy of the term.
		/// </summary>
		ITerm Clone();
	}

	/// <summary>
	/// Builds one name from a collection of terms.
	/// </summary>
	public interface IInterpreter
	{
		string Evaluate(TermCollection terms, Config config);
	}
}
