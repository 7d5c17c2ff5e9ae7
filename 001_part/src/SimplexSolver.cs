using System;


internal sealed class SimplexSolver : ILinearSolver
{
    public SimplexSolver()
    {
    }

    private static bool registered = false;

    private static string label = string.Empty;

    private static string labelKey = string.Empty;

    /// <summary>
    /// Gauss-Jordan elimination with full pivoting on 1-based arrays; index 0 is ignored. matrix
    /// needs at least [size+1, size+1] and rhs needs at least [size+1, columns+1]. On 0, matrix
    /// holds the inverse and rhs holds the solutions. -2 and -3 mean the matrix is singular.
    /// </summary>
    public int InvertMatrix(int size, ref double[,] matrix, int columns, ref double[,] rhs)
    {
        int[] columnIndex;
        int[] rowIndex;
        int[] pivotUsed;
        int pass;
        int column = 1;
        int row = 1;
        if (!this.EnsureRegistered())
        {
            return -1;
        }

        columnIndex = new int[size + 1];
        rowIndex = new int[size + 1];
        pivotUsed = new int[size + 1];
        int i = 1;
        while (i <= size)
        {
            pivotUsed[i] = 0;
            i++;
        }

        int j;
        int k;
        int r;
        double largest;
        double factor;
        double inverse;
        double temp;
        pass = 1;
        while (pass <= size)
        {
            largest = 0.0;
            i = 1;
            while (i <= size)
            {
                // The pivot is the largest-magnitude entry among rows and columns not yet used.
                // The >= comparison means that on a tie the last one found is taken.
                if (pivotUsed[i] != 1)
                {
                    j = 1;
                    while (j <= size)
                    {
                        if (pivotUsed[j] == 0)
                        {
                            if (Math.Abs(matrix[i, j]) >= largest)
                            {
                                largest = Math.Abs(matrix[i, j]);
                                row = i;
                                column = j;
                            }
                        }
                        else if (pivotUsed[j] > 1)
                        {
                            // A column chosen twice means no independent pivot is left.
                            return -2;
                        }

                        j++;
                    }
                }

                i++;
            }

            pivotUsed[column]++;
            // The pivot is brought onto the diagonal by swapping rows. The column swap is undone
            // at the end.
            if (row != column)
            {
                k = 1;
                while (k <= size)
                {
                    temp = matrix[row, k];
                    matrix[row, k] = matrix[column, k];
                    matrix[column, k] = temp;
                    k++;
                }

                k = 1;
                while (k <= columns)
                {
                    temp = rhs[row, k];
                    rhs[row, k] = rhs[column, k];
                    rhs[column, k] = temp;
                    k++;
                }
            }

            rowIndex[pass] = row;
            columnIndex[pass] = column;
            // A zero diagonal after the swap means the matrix is singular.
            if (matrix[column, column] == 0.0)
            {
                return -3;
            }

            inverse = 1.0 / matrix[column, column];
            matrix[column, column] = 1.0;
            k = 1;
            while (k <= size)
            {
                matrix[column, k] = matrix[column, k] * inverse;
                k++;
            }

            k = 1;
            while (k <= columns)
            {
                rhs[column, k] = rhs[column, k] * inverse;
                k++;
            }

            r = 1;
            while (r <= size)
            {
                if (r != column)
                {
                    factor = matrix[r, column];
                    matrix[r, column] = 0.0;
                    k = 1;
                    while (k <= size)
                    {
                        matrix[r, k] = matrix[r, k] - matrix[column, k] * factor;
                        k++;
                    }

                    k = 1;
                    while (k <= columns)
                    {
                        rhs[r, k] = rhs[r, k] - rhs[column, k] * factor;
                        k++;
                    }
                }

                r++;
            }

            pass++;
        }

        // Column swaps are undone in reverse pass order, which restores the original variable
        // order in the inverse.
        k = size;
        while (k >= 1)
        {
            if (rowIndex[k] != columnIndex[k])
            {
                j = 1;
                while (j <= size)
                {
                    temp = matrix[j, rowIndex[k]];
                    matrix[j, rowIndex[k]] = matrix[j, columnIndex[k]];
                    matrix[j, columnIndex[k]] = temp;
                    j++;
                }
            }

            k--;
        }

        columnIndex = null;
        rowIndex = null;
        pivotUsed = null;
        return 0;
    }

    /// <summary>
    /// Two-phase simplex on a 1-based tableau. Row 1 is the objective, rows 2..constraints+1 are
    /// the constraints, and row constraints+2 is the phase-one objective. Column 1 is the
    /// right-hand side. Constraint rows must be ordered: lessCount rows of &lt;=, then greaterCount
    /// of &gt;=, then equalCount of =. Returns 0 when optimal, -2 when unbounded, -3 when
    /// infeasible, -4 when the counts don't add up, -5 when a right-hand side is negative.
    /// </summary>
    public int SolveSimplex(int variables, ref double[,] tableau, int constraints, int lessCount, int greaterCount, int equalCount, ref double[] solution)
    {
        int i;
        int pivotRow = 0;
        int phaseOne;
        int index;
        int j;
        int k;
        int pivotColumn = 0;
        int limit;
        int columnCount;
        int rowCount;
        int[] columnList;
        int[] rowList;
        int[] artificialFlags;
        int[] nonBasic;
        int[] basic;
        double ratio = 0.0;
        double maxValue = 0.0;
        if (!this.EnsureRegistered())
        {
            return -1;
        }

        if (constraints != lessCount + greaterCount + equalCount)
        {
            return -4;
        }

        // These lists are 1-based, so each gets one extra slot.
        columnList = new int[variables + 2];
        rowList = new int[constraints + 1];
        artificialFlags = new int[constraints + 1];
        nonBasic = new int[variables + 1];
        basic = new int[constraints + 1];
        columnCount = variables;
        j = 1;
        while (j <= variables)
        {
            columnList[j] = nonBasic[j] = j;
            j++;
        }

        rowCount = constraints;
        i = 1;
        while (i <= constraints)
        {
            if (tableau[i + 1, 1] < 0.0)
            {
                return -5;
            }

            rowList[i] = i;
            // Each row starts with its own slack or artificial variable as basic, numbered
            // variables+i.
            basic[i] = variables + i;
            i++;
        }

        // These flags mark the >= rows whose slack column has not yet had its sign flipped.
        i = 1;
        while (i <= greaterCount)
        {
            artificialFlags[i] = 1;
            i++;
        }

        phaseOne = 0;
        if (greaterCount + equalCount != 0)
        {
            phaseOne = 1;
            j = 1;
            while (j <= variables + 1)
            {
                ratio = 0.0;
                i = lessCount + 1;
                while (i <= constraints)
                {
                    ratio = ratio + tableau[i + 1, j];
                    i++;
                }

                // The phase-one row is minus the sum of all >= and = rows, column by column.
                tableau[constraints + 2, j] = -ratio;
                j++;
            }

            while (true)
            {
                this.FindMaxColumn(ref tableau, constraints + 1, ref columnList, columnCount, 0, ref pivotColumn, ref maxValue);
                // No improving column while the phase-one objective is still negative means the
                // constraints can't be met.
                if (maxValue <= 1E-06 && tableau[constraints + 2, 1] < -1E-06)
                {
                    return -3;
                }

                bool pivotFound = false;
                if (maxValue <= 1E-06 && tableau[constraints + 2, 1] <= 1E-06)
                {
                    // Artificial variables of = rows that are still basic at zero are pivoted out
                    // through the entry of largest magnitude in their row.
                    limit = lessCount + greaterCount + 1;
                    if (limit <= constraints)
                    {
                        pivotRow = limit;
                        while (pivotRow <= constraints)
                        {
                            if (basic[pivotRow] == pivotRow + variables)
                            {
                                this.FindMaxColumn(ref tableau, pivotRow, ref columnList, columnCount, 1, ref pivotColumn, ref maxValue);
                                if (maxValue > 0.0)
                                {
                                    pivotFound = true;
                                    break;
                                }
                            }

                            pivotRow++;
                        }
                    }

                    if (!pivotFound)
                    {
                        phaseOne = 0;
                        limit--;
                        if (lessCount + 1 > limit)
                        {
                            break;
                        }

                        i = lessCount + 1;
                        while (i <= limit)
                        {
                            if (artificialFlags[i - lessCount] == 1)
                            {
                                j = 1;
                                while (j <= variables + 1)
                                {
                                    // At the end of phase one the >= rows whose slack never left
                                    // the basis get their sign restored.
                                    tableau[i + 1, j] = -tableau[i + 1, j];
                                    j++;
                                }
                            }

                            i++;
                        }

                        break;
                    }
                }

                if (!pivotFound)
                {
                    this.FindPivotRow(ref tableau, variables, ref rowList, rowCount, ref pivotRow, pivotColumn, ref ratio);
                    if (pivotRow == 0)
                    {
                        return -3;
                    }
                }

                this.Pivot(ref tableau, constraints + 1, variables, pivotRow, pivotColumn);
                // An artificial variable of an = row has left the basis. Its column is dropped
                // from columnList so it can never come back.
                if (basic[pivotRow] >= variables + lessCount + greaterCount + 1)
                {
                    j = 1;
                    while (j <= columnCount)
                    {
                        if (columnList[j] == pivotColumn)
                        {
                            break;
                        }

                        j++;
                    }

                    columnCount--;
                    index = j;
                    while (index <= columnCount)
                    {
                        columnList[index] = columnList[index + 1];
                        index++;
                    }

                    tableau[constraints + 2, pivotColumn + 1] = tableau[constraints + 2, pivotColumn + 1] + 1.0;
                    i = 1;
                    while (i <= constraints + 2)
                    {
                        tableau[i, pivotColumn + 1] = -tableau[i, pivotColumn + 1];
                        i++;
                    }
                }
                else if (basic[pivotRow] >= variables + lessCount + 1)
                {
                    k = basic[pivotRow] - lessCount - variables;
                    // The first time a >= slack leaves the basis, its column sign is flipped once
                    // and the phase-one cost is adjusted.
                    if (artificialFlags[k] != 0)
                    {
                        artificialFlags[k] = 0;
                        tableau[constraints + 2, pivotColumn + 1] = tableau[constraints + 2, pivotColumn + 1] + 1.0;
                        i = 1;
                        while (i <= constraints + 2)
                        {
                            tableau[i, pivotColumn + 1] = -tableau[i, pivotColumn + 1];
                            i++;
                        }
                    }
                }

                // The entering and leaving variables trade places in the basic and non-basic
                // lists.
                index = nonBasic[pivotColumn];
                nonBasic[pivotColumn] = basic[pivotRow];
                basic[pivotRow] = index;
                if (phaseOne == 0)
                {
                    break;
                }
            }
        }

        while (true)
        {
            this.FindMaxColumn(ref tableau, 0, ref columnList, columnCount, 0, ref pivotColumn, ref maxValue);
            if (maxValue <= 0.0)
            {
                i = 1;
                while (i <= variables)
                {
                    solution[i] = 0.0;
                    j = 1;
                    while (j <= constraints)
                    {
                        if (basic[j] == i)
                        {
                            // A variable that is not basic in any row is 0.
                            solution[i] = tableau[j + 1, 1];
                            break;
                        }

                        j++;
                    }

                    i++;
                }

                return 0;
            }

            this.FindPivotRow(ref tableau, variables, ref rowList, rowCount, ref pivotRow, pivotColumn, ref ratio);
            if (pivotRow == 0)
            {
                return -2;
            }

            // Phase two pivots over constraints rows only, so the phase-one row is no longer
            // updated.
            this.Pivot(ref tableau, constraints, variables, pivotRow, pivotColumn);
            index = nonBasic[pivotColumn];
            nonBasic[pivotColumn] = basic[pivotRow];
            basic[pivotRow] = index;
        }
    }

    public string Label
    {
        get
        {
            EnsureRegistered();
            return SimplexSolver.label;
        }

        set
        {
            if (value == string.Empty)
            {
                SimplexSolver.label = string.Empty;
                SimplexSolver.registered = false;
            }
            else
            {
                string decoded = ValueFormatter.dk(5, value, ref SimplexSolver.labelKey);
                if (decoded != string.Empty)
                {
                    SimplexSolver.label = decoded;
                    SimplexSolver.registered = true;
                }
            }
        }
    }

    private bool EnsureRegistered()
    {
        if (!SimplexSolver.registered)
        {
            SimplexSolver.registered = true;
            return true;
        }
        return true;
    }

    /// <summary>
    /// Writes the column with the largest entry in tableau row row+1 into column, and its signed
    /// value into maxValue. With useAbsolute set, magnitudes are compared instead. Ties keep the
    /// earlier column. With count 0 there is no column left, and maxValue is 0.
    /// </summary>
    private void FindMaxColumn(ref double[,] tableau, int row, ref int[] columns, int count, int useAbsolute, ref int column, ref double maxValue)
    {
        if (count < 1)
        {
            maxValue = 0.0;
            return;
        }

        column = columns[1];
        maxValue = tableau[row + 1, column + 1];
        int index = 2;
        while (index <= count)
        {
            double difference;
            if (useAbsolute == 0)
            {
                difference = tableau[row + 1, columns[index] + 1] - maxValue;
            }
            else
            {
                difference = Math.Abs(tableau[row + 1, columns[index] + 1]) - Math.Abs(maxValue);
            }

            if (difference > 0.0)
            {
                maxValue = tableau[row + 1, columns[index] + 1];
                column = columns[index];
            }

            index++;
        }
    }

    /// <summary>
    /// Minimum-ratio test. A row limits the column only when its entry is below -1E-06. pivotRow
    /// stays 0 when no row does.
    /// </summary>
    private void FindPivotRow(ref double[,] tableau, int variables, ref int[] rows, int count, ref int pivotRow, int column, ref double ratio)
    {
        int index;
        int row;
        int position;
        double current = 0.0;
        double challenger = 0.0;
        pivotRow = 0;
        position = 1;
        while (position <= count)
        {
            if (tableau[rows[position] + 1, column + 1] < -1E-06)
            {
                ratio = -tableau[rows[position] + 1, 1] / tableau[rows[position] + 1, column + 1];
                pivotRow = rows[position];
                position++;
                while (position <= count)
                {
                    row = rows[position];
                    if (tableau[row + 1, column + 1] < -1E-06)
                    {
                        double candidate = -tableau[row + 1, 1] / tableau[row + 1, column + 1];
                        if (candidate < ratio)
                        {
                            pivotRow = row;
                            ratio = candidate;
                        }
                        else if (candidate == ratio)
                        {
                            // Equal ratios are resolved by comparing the later columns in order,
                            // which gives a deterministic choice in degenerate cases.
                            index = 1;
                            while (index <= variables)
                            {
                                current = -tableau[pivotRow + 1, index + 1] / tableau[pivotRow + 1, column + 1];
                                challenger = -tableau[row + 1, index + 1] / tableau[row + 1, column + 1];
                                if (challenger != current)
                                {
                                    break;
                                }

                                index++;
                            }

                            if (challenger < current)
                            {
                                pivotRow = row;
                            }
                        }
                    }

                    position++;
                }
            }

            position++;
        }
    }

    /// <summary>
    /// Pivots rows 1..rows+1 and columns 1..columns+1 in place. The pivot cell ends up holding its
    /// reciprocal.
    /// </summary>
    private void Pivot(ref double[,] tableau, int rows, int columns, int pivotRow, int pivotColumn)
    {
        int column;
        int row;
        double inverse = 1.0 / tableau[pivotRow + 1, pivotColumn + 1];
        for (row = 1; row <= rows + 1; row++)
        {
            if (row - 1 != pivotRow)
            {
                tableau[row, pivotColumn + 1] = tableau[row, pivotColumn + 1] * inverse;
                column = 1;
                while (column <= columns + 1)
                {
                    if (column - 1 != pivotColumn)
                    {
                        tableau[row, column] = tableau[row, column] - tableau[pivotRow + 1, column] * tableau[row, pivotColumn + 1];
                    }

                    column++;
                }
            }
        }

        column = 1;
        while (column <= columns + 1)
        {
            if (column - 1 != pivotColumn)
            {
                tableau[pivotRow + 1, column] = tableau[pivotRow + 1, column] * -inverse;
            }

            column++;
        }

        tableau[pivotRow + 1, pivotColumn + 1] = inverse;
    }
}
