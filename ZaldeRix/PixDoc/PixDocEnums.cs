namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// Kind of a PixNode: a container holds other nodes, a scalar (a page) holds none.
	/// </summary>
	public enum PixNodeType
	{
		ContainerNode = 0,
		ScalarNode = 1,
		Container = ContainerNode,
		Scalar = ScalarNode,
		PageNode = ScalarNode
	}

	/// <summary>
	/// What PageProcessing does with a side on which a job separator was detected.
	/// </summary>
	public enum JobSeparatorAction
	{
		None = 0,
		AddInNewDocument,
		AddInOldDocument,
		DiscardPage,
		DiscardSide
	}
}
