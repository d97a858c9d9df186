namespace ZaldeRix.Drivers
{
	/// <summary>
	/// Each hundred groups one prompt kind, and codes ending in 99 carry the answer.
	/// </summary>
	internal enum ScannerInstallTags
	{
		RequestTag = 102,  
		TitleTag = 103,

		AnsweredTag = 199,

		YesNoMessage = 201, // const char*
		YesNoDefault = 202, // BOOL
		YesNoAnswer = 299,  // BOOL

		ShowMessage = 301,  // const char*

		AskStringMessage = 401,  // const char* 
		AskStringDefault = 402,  // const char* 
		AskStringAnswer = 499,  // const char*
	}
}
