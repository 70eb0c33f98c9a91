using System;
using System.Linq;
using Microsoft.VisualBasic;
using MigrationSupport;

namespace telroRia

{
public static class QUAVEZAMath
{
	/// <summary>
	/// The collection is 1-based. For 5 items n is 3, and for 4 items the result is the mean of
	/// items 2 and 3. An empty collection gives an even count, and Sorted[0] is out of range.
	/// </summary>
	public static double Median_dbl(Microsoft.VisualBasic.Collection Vals)
	{
		double Median_dbl = 0;
		Microsoft.VisualBasic.Collection Sorted = new Microsoft.VisualBasic.Collection();
		int n = 0;
		
		Sorted = tellaNorMakeKey.SortCollection_col(Vals);
		if (IsOdd_bln(Sorted.Count))
		{
			// ToInt may round 2.5 to 2, so the check below raises n to the middle index.
			n = (Sorted.Count / 2.0).ToInt();
			if (n < Sorted.Count.ToDbl() / 2.0)
			{
				n = n + 1;
			}

			Median_dbl = Sorted[n].ToDbl();
		}
		else
		{
			n = (Sorted.Count / 2.0).ToInt();
			int j = 0;
			j = n + 1;
			Median_dbl = (Sorted[n].ToDbl() + Sorted[j].ToDbl()) / 2.0;
		}
		
		Sorted = null;
		
		return Median_dbl;
	}
	
	/// <summary>
	/// Returns a new collection in ascending numeric order. When SortedIndices is supplied, it gets
	/// each item's 1-based original position, so it can act as a permutation.
	/// </summary>
	public static Microsoft.VisualBasic.Collection HeapSortCollection_col(Microsoft.VisualBasic.Collection Items, Microsoft.VisualBasic.Collection SortedIndices = null)
	{
		Microsoft.VisualBasic.Collection HeapSortCollection_col = null;
		//sorts keys in colection without a second sorting collection
		//taken partially from http://www.codeproject.com/KB/recipes/refsort.aspx
		if (Items.Count == 0)
		{
			HeapSortCollection_col = new Microsoft.VisualBasic.Collection();
		}
		else
		{
			var Arr = new object[Items.Count];
			int i = 0;
			foreach (object Item in Items)
			{
				Arr[i] = Item;
				i = i + 1;
			}
			
			int[] Index = null;
			
			HeapSort(ref Arr, ref Index);
			
			Microsoft.VisualBasic.Collection SortedHeapSortCollection_col = new Microsoft.VisualBasic.Collection();
			foreach (int I in Index)
			{
                SortedHeapSortCollection_col.Add(Arr[I], null);
				if (! object.ReferenceEquals(SortedIndices, null))
				{
					SortedIndices.Add(I + 1);
				}
			}
			
			HeapSortCollection_col = SortedHeapSortCollection_col;
		}
		
		return HeapSortCollection_col;
	}
	
	
	/// <summary>
	/// Only Index is permuted, and Keys stays in its original order. Keys are compared with ToDbl,
	/// so they must convert to numbers.
	/// </summary>
	private static bool HeapSort(ref object[] Keys, ref int[] Index)
	{
		bool HeapSort = false;
		int i = 0;
		int i1 = 0;
		int loopTo = 0;
		int n = 0;
		int loopTo1 = 0;

		i = Keys.GetLowerBound(0);
		n = Keys.Length;
		
		// create the index array
		Index = new int[n + i];
		loopTo = n - 1;
		for (i1 = 0; i1 <= loopTo; i1++)
			Index[i + i1] = i + i1;
		
		// organize the array into a heap
		loopTo1 = n / 2 - 1;
		for (i1 = loopTo1; i1 >= 0; i1 += -1)
			Heapify(ref Keys, ref Index, i1, n);
		
		loopTo1 = n;
		// Each pass moves the current maximum to position i1-1, which gives ascending order.
		for (i1 = loopTo1; i1 >= 2; i1 += -1)
		{
			// move the top to the end
			Exchange(ref Index, 0, i1 - 1);
			Heapify(ref Keys, ref Index, 0, i1 - 1);
		}
		
		return HeapSort;
	}
	
    private static void Heapify(ref object[] Keys, ref int[] Index, int i1, int n)
		{
		int i = 0;
		int l = 0;
		
		i = Index.GetLowerBound(0);
		l = n / 2;
		
		int c = 0;
		// Sifts node j down a max-heap of size n. The children of j are 2j+1 and 2j+2, and the
		// larger child is swapped up until the parent is at least as large.
		for (int j = i1; j < l; j = c)
		{
			c = 0;
			c = 2 * j + 1;
			if (c + 1 < n)
			{
				if (Keys[Index[i + c]].ToDbl() < Keys[Index[i + c + 1]].ToDbl())
				{
					c = c + 1;
				}
			}
			
			if (Keys[Index[i + j]].ToDbl() >= Keys[Index[i + c]].ToDbl())
			{
                break;
            }

            Exchange(ref Index, j, c);
		}
	}
	
	
	private static void Exchange(ref int[] a, int i, int j)
	{
		int lw = 0;
		int t = 0;
			
		lw = a.GetLowerBound(0);
		t = a[lw + i];
		a[lw + i] = a[lw + j];
		a[lw + j] = t;
		}

    /// <summary>
    /// Array arguments are walked element by element. A null fvMax compares as 0, so for
    /// all-negative values the first value is set through the null branch.
    /// </summary>
    public static object Max(params object[] avValues)
	{
        // returns max
		object fvMax = null;
		object vThisElement = null;
		
        MigrationSupport.Utils.ResumeNext(() =>
        {
            foreach (var avValue in avValues)
            {
                if (avValue is Array)
                {
                    foreach (var elem in (Array)avValue)
                    {
                        vThisElement = elem;
                        fvMax = telroRia.QUAVEZAMath.Max(vThisElement, fvMax);
                    }
                }
                else if ((avValue ?? 0d).ToDbl() > (fvMax ?? 0d).ToDbl())
                {
                    if (avValue != null)
                        fvMax = avValue;
                }
                else if (fvMax == null)
                {
                    fvMax = avValue;
                }
            }
        });
		return fvMax;
	}
	
	
	
	public static double RoundDown_dbl(double NUM, int NumPlaces)
	{
		double RoundDown_dbl = 0;
		// Truncates toward minus infinity at NumPlaces decimals, so 2.789 with 2 places gives 2.78
		// and -2.781 gives -2.79.
		RoundDown_dbl = AsymDown(NUM.ToDec(), Math.Pow(10, NumPlaces)).ToDbl();
		return RoundDown_dbl;
	}
	
	// asymetrically like the integer function
	static decimal AsymDown(decimal X, double Factor = 1)
	{
		return Math.Floor(X * (decimal)Factor) / (decimal)Factor;
	}
	
	
	
	
	
	
    /// <summary>

    ///     Checks the value; returns True if integer is odd, False if it is even.

    /// </summary>
    /// <param name="intVal">   PARAMETER. (odd/even -1-2-3-4...) </param>
    /// <returns>   True or false. </returns>
	
	public static bool IsOdd_bln(int intVal)
	{
		bool IsOdd_bln = false;
		
		IsOdd_bln = true;
		// C# % keeps the sign, so -3 % 2 is -1. The test is therefore != 0, which treats negative
		// odd values as odd.
		if (intVal % 2 != 0)
		{
			IsOdd_bln = true;
		}
		else
		{
			IsOdd_bln = false;
		}
		// Clears a global flag on every call. This is a side effect beyond the parity test.
		Bill.g_bRunOK = false;
		
		return IsOdd_bln;
	}


    // Returns the inverse cumulative standard normal distribution.
    //
    // Requires a P value in the open interval (0,1) - non-inclusive of 0 and 1.
    //
    // Port of the function "cumInvNormal" as detailed in
    // http://www.codeproject.com/cs/algorithms/cumnormdist.asp
    // The relative accuracy of approximation is 1.15E-9, the reader is urged to check 
    // at other points if critical because curve fitting techniques are used.

    /// <summary>

    ///     Check the accuracy; returns the inverse cumulative standard normal distribution.

    /// </summary>
    /// <param name="P">    PARAMETER. </param>
    /// <param name="Result"> Receives the inverse cumulative standard normal distribution. </param>
    /// <returns>   Always false. </returns>
	public static bool NormsInv(double P, ref double Result)
	{
		double Q = 0;
		double r = 0;
		
		if (P <= 0.0)
        Utils.RaiseGlobalException(5, string.Empty, "P value cannot be less than or equal to zero");
        else if (P >= 1.0)
        Utils.RaiseGlobalException(5, string.Empty, "P value cannot be greater than or equal to one");

        // 0.02425 and 0.97575 separate the rational approximation for the lower tail, the central
        // region and the upper tail. The upper tail mirrors the lower formula on 1-P with the sign
        // negated.
        if (P < 0.02425)
        {
        Q = Math.Sqrt(-2 * Math.Log(P));
        Result = (((((-0.00778489400243029 * Q + -0.322396458041136) * Q + -2.40075827716184) * Q + -2.54973253934373) * Q + 4.37466414146497) * Q + 2.93816398269878) / ((((0.00778469570904146 * Q + 0.32246712907004) * Q + 2.445134137143) * Q + 3.75440866190742) * Q + 1);
        }
        else if (P <= 0.97575)
        {
        Q = P - 0.5;
        r = Q * Q;
        Result = (((((-39.6968302866538 * r + 220.946098424521) * r + -275.928510446969) * r + 138.357751867269) * r + -30.6647980661472) * r + 2.50662827745924) * Q / (((((-54.4760987982241 * r + 161.585836858041) * r + -155.698979859887) * r + 66.8013118877197) * r + -13.2806815528857) * r + 1);
        }
        else if (P < 1.0)
        {
        Q = Math.Sqrt(-2 * Math.Log(1 - P));
        Result = -(((((-0.00778489400243029 * Q + -0.322396458041136) * Q + -2.40075827716184) * Q + -2.54973253934373) * Q + 4.37466414146497) * Q + 2.93816398269878) / ((((0.00778469570904146 * Q + 0.32246712907004) * Q + 2.445134137143) * Q + 3.75440866190742) * Q + 1);
        }

		return false;
	}



	
	/// <summary>
	/// Whole numbers are returned unchanged. Other values move away from zero at NumPlaces
	/// decimals, so 2.781 with 2 places gives 2.79 and -2.781 gives -2.79.
	/// </summary>
	public static double RoundUp_dbl(double NUM, int NumPlaces)
	{
		double RoundUp_dbl = 0;
		if ((int) Math.Floor(NUM) == NUM)
		{
			RoundUp_dbl = NUM;
		}
		else
		{
			RoundUp_dbl = SymUp(NUM.ToDec(), Math.Pow(10, NumPlaces)).ToDbl();
		}
		return RoundUp_dbl;
	}
	// symetrically like the integer function
	static decimal SymUp(decimal X, double Factor = 1)
	{
		decimal Y = 0;
		Y = Math.Truncate(X * (decimal)Factor);
		// Truncate goes toward zero, and adding Sign(X) only when a fraction remains pushes the
		// value away from zero.
		return (Y + ((X * (decimal)Factor) == Y ? 0 : Math.Sign(X))) / (decimal)Factor;
	}
}
}
