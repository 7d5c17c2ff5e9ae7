/*
 * Draws uniform, Bernoulli, ranged, Gaussian and shuffle values from the one System.Random made in
 * the constructor, and all randomness comes through NextUniform.
 */
using System;

public sealed class RandomSource
{
	private int seed;
	private int hasSpare;
	private double spare;
	Random generator;

	private int position;
	private int swapValue;
	private int target;
	private int step;
	private int remaining;


	public RandomSource()
	{
		hasSpare = 0;
		generator = new Random();
		seed = -generator.Next();
	}

	public RandomSource(int p_seed)
	{
		hasSpare = 0;
		seed=-p_seed;
		generator = new Random(p_seed);
	}


	public int GetSeed()
	{
		return seed;
	}

	public void SetSeed(int p_seed)
	{
		seed=p_seed;
	}


	public double NextUniform()
	{
		return generator.NextDouble();
	}


	public bool NextBernoulli(double p_rate)
	{
		if(p_rate == 1.000)
			return true;
		else
			return (NextUniform() <= p_rate);
	}


	public double NextDoubleInRange(double p_low, double p_high)
	{
		return (p_low + (p_high - p_low) * NextUniform());
	}


	/// <summary>
	/// Flooring low plus (high-low) times a value in [0,1) lands in low..high-1, so 0 and 5 give 0
	/// to 4.
	/// </summary>
	public int NextIntInRange(int p_low, int p_high)
	{
		return (int)Math.Floor(p_low + (p_high - p_low) * NextUniform());
	}


	/// <summary>
	/// Polar method: each accepted point yields two deviates, one returned now and one cached for
	/// the next call, which keeps the p_sd of the call that made it.
	/// </summary>
	public double NextGaussian(double p_sd)
	{
		if(hasSpare == 0)
		{
			double fac, r, v1, v2;

			do
			{
				v1 = 2.0 * NextUniform() -1.0;
				v2 = 2.0 * NextUniform() -1.0;
				r = v1*v1 + v2*v2;
			}while(r >= 1.0 || r == 0.0);


			fac = Math.Sqrt (-2.0 * Math.Log (r) / r);
			spare = v1 * fac * p_sd;
			hasSpare = 1;

			return v2 * fac * p_sd;
		}

		else
		{
			hasSpare = 0;
			return spare;
		}
	}



	/// <summary>
	/// Positions are 1-based: each step swaps slot position-1 with a random slot from there to
	/// size-1, so only the first size entries are permuted.
	/// </summary>
	public void ShufflePermutation( int[] list, int size)
	{
		position = 1;
		step = 1;
		remaining = (size - position + step) / step;

		while(remaining > 0)
		{
			target= (int)((size-position+1)*NextUniform()+position);
			swapValue=list[target-1];
			list[target-1]=list[position-1];
			list[position-1]=swapValue;

			remaining--;
			position+=step;
		}

		return ;
	}
}
