using System;

namespace ZaldeRix.Naming
{
	/// <summary>
	/// Class to hold both list of Naming pieces and level of nodes
	/// </summary>
	[Serializable]
	public class NamingSchema
	{
		public NamingSchema()
		{
			m_TermsList = new TermCollection();
		}

		/// <summary>
		/// Terms are cloned one by one, so later edits to the source collection or its terms do not
		/// reach this schema.
		/// </summary>
		public NamingSchema(TermCollection terms)
		{
			m_TermsList = new TermCollection();
			foreach (ITerm term in terms)
			{
				m_TermsList.Add(term.Clone());
			}
		}

		public TermCollection Terms
		{
			get
			{
				return m_TermsList;
			}
		}

		public void SetInterpreter(IInterpreter interpreter)
		{
			m_Interpreter = interpreter;
		}

		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public string Evaluate(Config config)
		{
			if (config == null)
			{
				throw new ArgumentNullException("config");
			}
			return m_Interpreter.Evaluate(m_TermsList, config);
		}

		/// <summary>
		/// Stops at the first failing term; an empty schema passes.
		/// </summary>
		public Boolean Check()
		{
			Boolean returnValue = true;

			foreach (ITerm term in m_TermsList)
			{
				returnValue &= term.Check();
				if (returnValue == false)
					break;
			}
			return returnValue;
		}


		/// <summary>
		/// Starts with the default interpreter, so Evaluate works before SetInterpreter is called;
		/// passing null to SetInterpreter makes Evaluate fail.
		/// </summary>
		private IInterpreter m_Interpreter = new DefaultInterpreter();
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private TermCollection m_TermsList;
	}
}
