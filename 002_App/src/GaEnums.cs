/// <summary>
/// Kinds the GA configuration (GaConfig) selects. Several members are one value under two names:
/// the callers use both.
/// </summary>
public enum OperatorPhase { Standard = 0, RealValued = Standard, Encoded = 1, Ranking = Encoded, All = Encoded }

/// <summary>Objective sense per objective; 0 is minimisation.</summary>
public enum ChromosomeState { Minimization = 0, Maximization = 1 }

/// <summary>Gene kind; 0 is a whole-number gene, which is rounded.</summary>
public enum ConstraintSpec { Fixed = 0, Variable = 1 }

/// <summary>Selection operator.</summary>
public enum Category { Tournament, Best, Roulette, Rank, Random2 }

/// <summary>Crossover operator.</summary>
public enum CrossoverKind { OnePoint, TwoPoint, Blend, Simulated }

/// <summary>
/// Mutation kind; Gaussian takes the per-gene step in MutationParameters, as Integer does.
/// </summary>
public enum OperatorKind { Binary = 0, Integer = 1, Polynomial = 2, Encoded = 3, BinPacking = Encoded, Tournament = 4, MutationOnly = 5, Gaussian = Integer }

/// <summary>Generation model.</summary>
public enum RepairMode { Linear, Standard, NoSelection, Clustering, Distance, Sharing = Distance, Packing }

/// <summary>Fitness scaling; Elitist takes the default branch.</summary>
public enum ReplacementKind { Elitist, Ranking, Sigma }

/// <summary>Constraint handling when two individuals are compared.</summary>
public enum ComparisonMode { None = 0, Fitness = None, Polynomial = 1, ScaledFitness = Polynomial, Gaussian = 2 }

/// <summary>Local search on the offspring; Custom is Nelder-Mead.</summary>
public enum InitKind { None = 0, Random = None, Custom = 1 }
