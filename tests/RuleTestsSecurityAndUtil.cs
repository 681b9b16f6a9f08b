// GameSecurity's masked values and Util's formats and hierarchy search.
using System;
using System.Reflection;
using GameSecurity;
using UnityEngine;
using Xunit;

public class SecurityAndUtilTests : RuleTest
{
	/// <summary>
	/// Reads the private _masked field by reflection to expose the stored bits; for a type without
	/// that field, GetField returns null and the call throws.
	/// </summary>
	static object Masked(object value)
	{
		return value.GetType().GetField("_masked", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(value);
	}

	[Fact]
	public void SecureIntegersCountLikePlainOnesButStoreMasked()
	{
		SInt32 a = 40;
		a += 1;
		a++;
		Assert.True(a > 41 && a < 43 && a == 42);
		Assert.NotEqual(42, (int)Masked(a));
		Assert.Equal(0, (int)default(SInt32));

		SInt64 b = 5000000000L;
		b += 1;
		// (5,000,000,001 × 2) − 2 = 10,000,000,000, a value that needs more than 32 bits.
		b = b * 2 - 2;
		Assert.Equal(10000000000L, (long)b);
		// Assumes an XOR mask: stored XOR plain yields the mask, whose high 32 bits must be
		// neither all zeros nor all ones.
		long key = (long)Masked(b) ^ 10000000000L;
		Assert.True(key >> 32 != 0 && key >> 32 != -1);  // the high half is masked too
		Assert.Equal(0L, (long)default(SInt64));
	}

	[Fact]
	public void SecureFloatKeepsItsValueButNotItsBits()
	{
		SFloat f = 1.5f;
		// 1.5 × 2 − 3.75 = −0.75.
		f = f * 2 - 3.75f;
		Assert.Equal(-0.75f, (float)f);
		Assert.True(f < 0);
		Assert.NotEqual(BitConverter.SingleToInt32Bits(-0.75f), (int)Masked(f));
		Assert.Equal(0f, (float)default(SFloat));
	}

	[Fact]
	public void TimeAndNumberFormats()
	{
		Assert.Equal("01:15", Util.TimeToStringMS(75));
		// 3725.9 s is 1 h, 2 min and 5.9 s; the fraction is dropped.
		Assert.Equal("01:02:05", Util.SecTimeToStringHMS(3725.9f));
		Assert.Equal("1,234,567", Util.IntToCommaString(1234567));
	}

	[Fact]
	public void FindDepthChildSearchesDepthFirstBelowTheParent()
	{
		// Tree: Hand holds A and a second Hand; A holds A1, which holds the deep Hand.
		GameObject root = new GameObject("Hand");
		GameObject a = new GameObject("A");
		GameObject deep = new GameObject("Hand");
		GameObject b = new GameObject("Hand");
		a.transform.SetParent(root.transform);
		new GameObject("A1").transform.SetParent(a.transform);
		deep.transform.SetParent(a.transform.GetChild(0));
		b.transform.SetParent(root.transform);

		Assert.Same(deep.transform, Util.FindDepthChild(root.transform, "Hand"));   // A's branch before B
		Assert.Same(a.transform, Util.FindDepthChild(root.transform, "A"));
		// B has no children, and its own name does not count as a match.
		Assert.Null(Util.FindDepthChild(b.transform, "Hand"));                      // not the parent itself
	}
}
