namespace Drarivan.Common
{
	internal class WorkerName
	{
		private WorkerName()
		{
		}

		/// <summary>
		/// 32- and 64-bit builds differ only by the "64" suffix before the extension.
		/// </summary>
		public const string workerSSM32 = "Drarivan.BarcodeXpress13.WorkerExports.ssm";
		public const string workerSSM64 = "Drarivan.BarcodeXpress13.WorkerExports64.ssm";
		public const string workerDLL32 = "Drarivan.BarcodeXpress13.WorkerExports.dll";
		public const string workerDLL64 = "Drarivan.BarcodeXpress13.WorkerExports64.dll";
	}
}
