/// <summary>
/// Wraps a System.Random and derives each draw from its NextDouble value in [0, 1): NextUniform
/// maps it linearly onto [minimum, maximum), and NextInt truncates that mapping, so NextInt(0, 5)
/// yields 0 to 4. NextChance returns true when probability is exactly 1 and otherwise compares one
/// draw with it. NextGaussian uses the polar method, which yields two zero-mean deviates per
/// accepted point; it returns one and keeps the other, already scaled by that call's deviation, for
/// the next call. Shuffle swaps each of the first count entries, by 1-based position, with a random
/// entry at or after it. GetSeed and SetSeed only read and write the stored seed, not the
/// generator.
/// </summary>
public class RandomSource {
	private int seed;
	private int hasSpare;
	private double spare;
	private System.Random random;
	private int position;
	private int swap;
	private int target;
	private int step;
	private int remaining;
	public RandomSource() {
		hasSpare = 0;
		random = new System.Random();
		this.seed = -random.Next();
	}
	public RandomSource(int initialSeed) {
		hasSpare = 0;
		random = new System.Random(initialSeed);
		this.seed = -initialSeed;
	}
	public int GetSeed() {
		return this.seed;
	}
	public void SetSeed(int initialSeed) {
		this.seed = initialSeed;
	}
	public double NextDouble() {
		return random.NextDouble();
	}
	public bool NextChance(double probability) {
		if(probability == 1d) {
			return true;
		}
		return NextDouble() <= probability;
	}
	public double NextUniform(double minimum, double maximum) {
		return minimum + (maximum - minimum) * NextDouble();
	}
	public int NextInt(int minimum, int maximum) {
		return (int) (minimum + (maximum - minimum) * NextDouble());
	}
	public double NextGaussian(double deviation) {
		if(hasSpare == 0) {
			double factor, radius, x, y;
			do {
				x = 2d * NextDouble() - 1d;
				y = 2d * NextDouble() - 1d;
				radius = x * x + y * y;
			} while(radius >= 1d || radius == 0d);
			factor = System.Math.Sqrt(-2d * System.Math.Log(radius) / radius);
			spare = x * factor * deviation;
			hasSpare = 1;
			return y * factor * deviation;
		} else {
			hasSpare = 0;
			return spare;
		}
	}
	/// <summary>
	/// Only the first count entries are permuted; target is drawn from [position, count], so
	/// every entry not yet placed can land at the current position.
	/// </summary>
	public void Shuffle(int[] values, int count) {
		position = 1;
		step = 1;
		remaining = (count - position + step) / step;
		while(remaining > 0) {
			target = (int) ((count - position + 1) * NextDouble() + position);
			swap = values[target - 1];
			values[target - 1] = values[position - 1];
			values[position - 1] = swap;
			remaining--;
			position += step;
		}
	}
}
