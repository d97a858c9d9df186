using System;
using System.Drawing;
using System.Collections.Generic;
using ZaldeRix;


/// <summary>
/// Merges barcode results from several passes into the list given at construction. That list is
/// modified in place.
/// </summary>
struct CMergeBarcodeResults
{
    public CMergeBarcodeResults(List<Barcode> originalResults)
    {
        m_originalResults = originalResults;
    }

    public void MergeWith( List<Barcode> additionalResults)
    {
        int nIndex = -1;
        foreach (Barcode additionalBarcode in additionalResults)
        {
            Barcode barcode = additionalBarcode;
            // First find Equal Barcode Result
            nIndex = FindEqualBarcodeResult(ref barcode);
            // A result whose region matches none of the existing ones is appended. Results
            // appended earlier in this loop also take part in later lookups.
            if (nIndex == noIndexFound)
            {
                // Didnt' find the same result - push to the free spot
                m_originalResults.Add(barcode);
            }
            else
            {
                // A matching region is replaced only by a stronger read of the same barcode type.
                // A matching region of another type, or an equal or weaker confidence, leaves the
                // list unchanged and drops the additional result.
                if ((m_originalResults[nIndex].Type == barcode.Type) &&
                     (m_originalResults[nIndex].Confidence < barcode.Confidence))
                {
                    // we have a winner!
                    m_originalResults[nIndex] = barcode;
                }
            }
        }

    }

    // Returns -1 if not found
    private int FindEqualBarcodeResult( ref Barcode additionalResult )
    {
		int nIndex = noIndexFound;
        // The first overlapping entry wins, even if a later entry overlaps more.
        for (int i = 0; i < m_originalResults.Count; i++)
        {
            Barcode originalResult = m_originalResults[i];
            if (IsEqualRegions( ref originalResult, ref additionalResult ))
            {
                nIndex = i;
                break;
            }
        }

        return nIndex;
    }

    // Returns TRUE if Regions are equal - more or less
    // the heuristic algorithm is used
    // mR - Money rectangle
    // aR - Additional rectangle

    private static bool IsEqualRegions(ref Barcode origResult, ref Barcode addResult)
    {
        // intersect rectangle
		Rectangle mR = new Rectangle( origResult.PosX, origResult.PosY, origResult.Width, origResult.Height );
		Rectangle aR = new Rectangle( addResult.PosX, addResult.PosY, addResult.Width, addResult.Height );
		Rectangle iR = Rectangle.Intersect( mR, aR );

		bool bEqual = false;
        // Only a non-empty overlap is scored. Rectangles that merely touch or are disjoint never
        // count as the same region.
        if (iR.Left < iR.Right && iR.Top < iR.Bottom)
        {
            // find square more or less
            int Mw = mR.Right - mR.Left; // Money rect width
            int Mh = mR.Bottom - mR.Top; // Money rect height
            int Aw = aR.Right - aR.Left; // Addition rect width
            int Ah = aR.Bottom - aR.Top; // Addition rect height
            int Iw = iR.Right - iR.Left; // Intersect rect width
            int Ih = iR.Bottom - iR.Top; // Intersect rect height

            int MS = Mh * Mw;  // Money rect square
            int AS = Ah * Aw;  // Addition rect square
            // The intersection area is doubled, so the test below passes when the overlap covers
            // more than half of either rectangle. Example: two 10x10 boxes offset by 4 pixels
            // overlap 6x10 = 60, doubled to 120 > 100, so they match. Offset by 6, the overlap is
            // 4x10 = 40, doubled to 80, so they do not.
            int IS = Ih * Iw * 2; // Intersect rect square func

            if (IS > MS || IS > AS)
            {
                bEqual = true;
            }
            else
            {
                bEqual = false;
            }
        }

        return bEqual;
    }

	public static int noIndexFound = -1;

	public List<Barcode> m_originalResults;
}
