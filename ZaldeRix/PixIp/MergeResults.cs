/*
 * Merges a second list of barcode results into a first one, treating two results as the same
 * barcode when their rectangles overlap enough. MergeWith looks up each additional result with
 * FindEqualBarcodeResult, which scans the original list with IsEqualRegions and returns the first
 * match or noIndexFound. Unmatched results are appended. A matched result replaces the original
 * only when the types agree and its confidence is higher. The list passed to the constructor is
 * edited in place.
 */
namespace ZaldeRix.PixIp
{
	#region Through ZaldeRix Includes
	using ZaldeRixUtility;
	using ZaldeRix;
	using ZaldeRix.Collections.Generic;
	using ZaldeRix.Mathematics;
	using ZaldeRix.Images;
	using ZaldeRix.Data.Settings;
	using ZaldeRix.Data.Labels;
	using ZaldeRix.AnnotationNS;
	using ZaldeRix.ReportNS;
	using ZaldeRix.Scanning;
	using ZaldeRix.Scripting;
	using ZaldeRix.Dts;
	using ZaldeRix.Threshold;
	using ZaldeRix.CropRegistration;
	using ZaldeRix.LineRemoval;
	using ZaldeRix.PreDefinedOptions;
	#endregion

	using System;
	using System.Xml.Serialization;
	using System.Collections.Generic;
	using System.Drawing;
	using Microsoft.Win32;

	struct ÑMergeBarcodeResults
	{
		public List<Barcode> m_originalResults;

		public ÑMergeBarcodeResults(List<Barcode> originalResults)
		{
			this.m_originalResults = originalResults;
		}

		public void MergeWith(List<Barcode> additionalResults)
		{
			int index;

			foreach (Barcode addBarCodeRes in additionalResults)
			{
				Barcode addBarCodeResult = addBarCodeRes;
				index = FindEqualBarcodeResult(ref addBarCodeResult);
				// Appended results join the searched list, so later additional results can match
				// them too. A match of a different Type is dropped and the original stays.
				if (index == noIndexFound)
				{
					this.m_originalResults.Add(addBarCodeRes);
				}
				else if (this.m_originalResults[index].Type == addBarCodeResult.Type)
				{
					// Equal confidence keeps the original.
					if (this.m_originalResults[index].Confidence < addBarCodeResult.Confidence)
					{
						this.m_originalResults[index] = addBarCodeRes;
					}
				}
			}
		}

		int FindEqualBarcodeResult(ref Barcode additionalResult)
		{
			int index = noIndexFound;

			for (int i = 0, count = this.m_originalResults.Count; i < count; ++i)
			{
				Barcode original = this.m_originalResults[i];
				if (IsEqualRegions(ref original, ref additionalResult))
				{
					index = i;
					break;
				}
			}

			return index;
		}

		static bool IsEqualRegions(ref Barcode origResult, ref Barcode addResult)
		{
			bool isEqual = false;
			Rectangle origRect = new Rectangle(origResult.PosX, origResult.PosY, origResult.Width, origResult.Height);
			Rectangle addRect = new Rectangle(addResult.PosX, addResult.PosY, addResult.Width, addResult.Height);

			Rectangle isectRect = Rectangle.Intersect(origRect, addRect);

			if (isectRect.Left < isectRect.Right && isectRect.Top < isectRect.Bottom)
			{
				int tempOrigWidth;
                int origFigure;
                int tempAddWidth;
                int addFigure;
				int tempIsectWidth;
                int isectFigure;

                tempOrigWidth = origRect.Right - origRect.Left;
                origFigure = (origRect.Bottom - origRect.Top) * tempOrigWidth;

                tempAddWidth = addRect.Right - addRect.Left;
                addFigure = (addRect.Bottom - addRect.Top) * tempAddWidth;

                tempIsectWidth = isectRect.Right - isectRect.Left;
                // Doubling the intersection area tests whether the overlap covers more than half
                // of either rectangle. Two 10x10 boxes offset by 4 overlap by 60, and 120 > 100
                // matches; offset by 5 gives 100, which does not.
                isectFigure = (isectRect.Bottom - isectRect.Top) * tempIsectWidth * 2;

                if ((isectFigure > origFigure) || (isectFigure > addFigure))
                {
                    isEqual = true;
                }
			}

			return (isEqual);
		}

		static public int noIndexFound = -1;
	}
}
