/*
 * Maximizes or minimizes a user-supplied objective over a box of bounded parameters. It does this
 * by coordinate-wise hill climbing on a grid refined from coarse to fine steps, with optional
 * random multistart, full grid sweeps per parameter and a Newton-style line search. Start checks
 * the license and inputs, clamps the instance's Point into its bounds and hands the instance
 * arrays to the shared Search routine; StartRaw does the same with arrays and a delegate owned by
 * the caller. Search changes the argument array in place before every objective call and finally
 * writes the best point into both the result and argument arrays. Abort, PauseRequested and
 * InProgress are read by reference during a run so another thread can steer it, and license state
 * is static and shared by every instance.
 */
using System;
using System.Threading;
using DordeNor;
using DordeNor.HC;

namespace App.Splines
{
    /// <summary>
    /// Each instance runs one search at a time, guarded by running. The per-parameter arrays are
    /// all sized to maxDimension at construction and exposed by reference, so callers fill them in
    /// place instead of assigning new arrays.
    /// </summary>
    internal class HillClimber : IHillClimbingAlgorithms, IParameterOptimization, IDisposable
    {
        private const int LicenseExpired = -1;       // Лицензия просрочена
        private const int NoTargetFunction = -2;     // Не задана таргет-функция
        private const int TooManyParameters = -3;    // Задано число параметров, большее максимального допустимого
        private const int Busy = -4;                 // Обработка выполняется
        private const int Interrupted = -5;          // Прерывание во время случайного старта
        private const int UnexpectedError = -100;    // Непредвиденная ошибка
        private const int ArithmeticError = -101;    // Вычислительная ошибка
        /// <summary>
        /// These product ids go to the license lookups and to the hardware identifier; Start needs
        /// the primary product licensed, while StartRaw accepts either.
        /// </summary>
        private const int PrimaryProductId = 2;      // Идентификатор основного продукта
        private const int SecondaryProductId = 9;    // Идентификатор дополнительного продукта
        private bool disposed;     // Индикатор высвобождения ресурсов
        private int maxDimension;       // Максимальное количество оптимизируемых параметров
        private int dimension;       // Действительное количество оптимизируемых параметров
        /// <summary>
        /// Backs the Id property only; Search never reads it.
        /// </summary>
        private int randomRestarts;       // Номер объекта
        private double[] point; // Текущие значения параметров
        private double[] lowerBound; // Нижние границы значений оптимизируемых параметров
        private double[] upperBound; // Верхние границы значений оптимизируемых параметров
        private double[] stepSizes; // Шаги изменения параметров
        private byte[] logScaled; // Флаги задания логарифмической оптимизации по соответствующим параметрам
        private double[] logBases; // Основание логарифма при задании логарифмической оптимизации
        private int[] divisions; // Число уровней разбиения диапазонов изменения значений соответствующих параметров
        /// <summary>
        /// Used as given when divisions is zero or negative; when divisions is positive Search
        /// overwrites minLevels and minSteps with the refinement count it derives.
        /// </summary>
        private int[] minLevels; // Число измельчений поисковой сетки
        private int[] minSteps; // Шаг измельчения поисковой сетки
        private byte[] activeParams; // Флаги задания оптимизации параметров
        private byte[] resetFlags; // Флаги циклического перебора значений параметров
        private double[] bestPoint; // Лучшие найденные значения параметров
        private double finalValue; // Значение целевой функции в найденной точке
        private byte[] discrete; // Флаги случайного задания стартовых значений параметров
        /// <summary>
        /// Start passes inProgress, abort and pauseRequested into Search by reference, so the
        /// search reads their current values at every check.
        /// </summary>
        private byte inProgress; // Признак выполнения случайного старта
        private byte abort; // Признак прерывания
        private byte pauseRequested; // Признак приостановки

        // ------------------------------------------------- 
        // Целевая функция, определенная пользователем 
        // ------------------------------------------------- 
        private TargetFunctionCall objectiveFunction;

        /// <summary>
        /// Any value other than the enum's zero value disables cyclic sweeps, because Search clears
        /// the active ResetFlags. RandomNewtonDerivativeSearch and CoordinateGradientSearch select
        /// their own branches, and every other value gets the plain coordinate walk.
        /// </summary>
        private SearchTypes searchType;
        /// <summary>
        /// Passed to Search as the number of extra random starts; Search explains how the starts
        /// are counted.
        /// </summary>
        private int maxIterations;
        /// <summary>
        /// Set to 1 while Start or StartRaw is inside Search; any call made during that time
        /// returns Busy.
        /// </summary>
        private byte running;     // Индикация исполнения
        /// <summary>
        /// Defaults to 1, so a new instance maximizes until Direction is set to 0.
        /// </summary>
        private byte direction = 1;
        private License.LicenseCheck licenseCheck = new License.LicenseCheck();

        // ----------------------------------- 
        // Состояние лицензий
        // ----------------------------------- 
        private static bool primaryLicensed = false;
        /// <summary>
        /// These statics are shared by every instance in the process: once one instance has a
        /// license, the others skip the lookup until a setter clears it with an empty string.
        /// </summary>
        private static bool secondaryLicensed = false;
        private static string primaryLicense = "";
        private static string secondaryLicense = "";
        private static string primaryKey = "";
        private static string secondaryKey = "";

        // -------------------------------- 
        // Поиск экстремума
        // -------------------------------- 
        private int Search(ref byte directionFlag, ref int count, double[] args, double[] lower, double[] upper, double[] steps, byte[] active, byte[] cyclic, double[] result, byte[] randomStart, ref byte inProgressFlag, ref byte abortFlag, ref byte pauseFlag, TargetFunctionCallRaw function, SearchTypes type, int restarts)
        {
            // Returns 0 when a result was written, and Interrupted when the run is stopped during
            // the first random start before any point was accepted. Comparisons use sign * a >
            // sign * b, which reads "a is strictly better than b" for both maximizing (sign 1) and
            // minimizing (sign -1), so a tie never counts as an improvement. Besides its
            // parameters, it reads and updates the instance arrays logBases, divisions, minLevels,
            // minSteps and logScaled at the same indexes.
            int i;
            // Random draws are integers 0..32766, because the upper bound of Next is exclusive;
            // they are scaled onto each parameter's range below.
            int randomRange = 32767;
            System.Random random = new System.Random();
            int sign;
            double[] initialPoint = new double[count];
            int[] refinements = new int[count];
            int[] refinementStep = new int[count];
            double[] baseSteps = new double[count];    // Исходные шаги для восстановления в процессе мультистарта
            bool refinementDone;
            double origin, trial, bestDown, bestUp;
            double current = 0.0;
            double[] values = new double[2];          // [0] - предыдущее значение, [1] - рекорд
            double[,] points = new double[2, count];  // [0] - текущая опорная точка, [1] - рекордная точка
            double value, downValue, upValue;
            bool tryDown, tryUp;
            // Remembers, per parameter, which direction last improved, so the coordinate walk
            // tries that direction first; it carries over across passes and starts.
            bool[] movingUp = new bool[count];

            // Циклический перебор применяется только при нулевом виде поиска
            if (type != 0)
            {
                // This writes into the caller's cyclic array, so after a run with a non-zero
                // search type the active flags stay cleared in ResetFlags.
                for (i = 0; i < count; i++)
                {
                    if (active[i] != 0)
                    {
                        cyclic[i] = 0;
                    }
                }
            }
            // -----------------------------------------------------
            // Установка направления поиска: максимум или минимум ТФ
            // -----------------------------------------------------
            if (directionFlag != 0)
            {
                sign = 1;
            }
            else
            {
                sign = -1;
            }
            // The starting point is saved so every start begins from the same values before its
            // random draws.
            for (i = 0; i < count; i++)
            {
                initialPoint[i] = args[i];
                movingUp[i] = true;
            }

            // ------------------------------------------ 
            // МУЛЬТИСТАРТ
            // ------------------------------------------
            bool hasRandomStart = false;
            int start;
            // Starts run from 0 to lastStart inclusive, so restarts = 3 allows four passes. If no
            // parameter is flagged for a random start, lastStart drops to 0 and only one start
            // runs.
            int lastStart = restarts;
            if (lastStart > 0)
            {
                for (i = 0; i < count; i++)
                {
                    if (randomStart[i] != 0)
                    {
                        hasRandomStart = true;
                        break;
                    }
                }
                if (!hasRandomStart)
                {
                    lastStart = 0;
                }
            }
            for (start = 0; start <= lastStart; start++)
            {
                for (i = 0; i < count; i++)
                {
                    // args is reset to the saved start values, so each start does not depend on
                    // where the previous one ended.
                    args[i] = initialPoint[i];
                }
                if (hasRandomStart)
                {
                    // The loop below keeps drawing random values until inProgressFlag is 0 again.
                    // Search never clears the flag itself, so the objective (through InProgress
                    // when called from Start) or another thread must clear it to accept a draw.
                    inProgressFlag = 1;
                    if (start == 0)
                    {
                        // On the first start the given point is evaluated first. If that call
                        // already clears the flag, the given point is used and no start is
                        // consumed; otherwise lastStart is decremented and random draws begin.
                        // Example: restarts 3 with the flag still set runs starts 0, 1 and 2,
                        // three in total, each from random values.
                        current = function();
                        if (inProgressFlag != 0)
                        {
                            lastStart--;
                        }
                    }
                    while (inProgressFlag != 0)
                    {
                        if (abortFlag != 0 || abort != 0)
                        {
                            // Прерывание во время случайного старта
                            break;
                        }
                        // A pause sets abortFlag and leaves it set, so once the pause is lifted
                        // the next abort check ends the search instead of resuming it.
                        if (pauseFlag != 0)
                        {
                            abortFlag = 1;  // Подтверждение перехода в режим прерывания
                            while (pauseFlag != 0)
                            {
                                System.Threading.Thread.Sleep(1000); // 1 сек 
                            }
                        }
                        for (i = 0; i < count; i++)
                        {
                            // Only parameters that are both active and flagged get random values;
                            // the rest keep their start values. An integral step gives a grid
                            // value: lower 0, upper 10, step 2 yields 10/2+1 = 6 levels, r % 6
                            // picks 0..5, so args becomes one of 0, 2, ..., 10. A fractional step
                            // gives lower + range * r / 32767, which stays just under upper.
                            if (randomStart[i] != 0 && active[i] != 0)
                            {
                                // Заполнение пространства параметров случайными значениями
                                if ((int)steps[i] == steps[i])
                                {
                                    // Значения кратны шагу
                                    args[i] = random.Next(0, randomRange) % (int)((upper[i] - lower[i]) / steps[i] + 1.0) * steps[i] + lower[i];
                                }
                                else
                                {
                                    // Непрерывное распределение для действительного параметра
                                    args[i] = (upper[i] - lower[i]) * random.Next(0, randomRange) / randomRange + lower[i];
                                }
                            }
                        }
                        current = function();
                    }
                }
                else
                {
                    current = function();
                }
                if (abortFlag != 0 || abort != 0)
                {
                    // Извещение прерывания с выходом из мультистарта
                    if (start == 0)
                    {
                        // If the first start is interrupted, an unaccepted random draw leaves args
                        // undefined, so no result is written; otherwise the current args are
                        // returned as they are.
                        if (hasRandomStart && inProgressFlag != 0)
                        {
                            // Случайный старт был прерван, аргументы не определены
                            return Interrupted;
                        }
                        for (i = 0; i < count; i++)
                        {
                            result[i] = args[i];
                        }
                        return 0;
                    }
                    // Последующие старты прерваны
                    for (i = 0; i < count; i++)
                    {
                        // After the first start, the record point from earlier starts is returned
                        // instead of the unfinished current one.
                        result[i] = points[1, i];
                        args[i] = result[i];
                    }
                    return 0;
                }
                // ---------------------- 
                // Текущий старт
                // ----------------------
                for (i = 0; i < count; i++)
                {
                    // points[0] is the reference point that coordinate moves start from; it
                    // changes only when a move improves current.
                    points[0, i] = args[i];
                }
                if (start == 0)
                {
                    // Установка начального рекорда
                    values[1] = current;
                    for (i = 0; i < count; i++)
                    {
                        points[1, i] = points[0, i];
                    }
                }
                for (i = 0; i < count; i++)
                {
                    if (active[i] != 0)
                    {
                        // This writes back into the instance's LogBases, so a base below 2 is
                        // raised to 2 for good.
                        logBases[i] = Math.Max(2.0, logBases[i]);   // Основание логарифма
                        // Zero or negative divisions take the refinement count and step from
                        // MinLevels and MinSteps, clamped to at least 0 and 1.
                        if (divisions[i] <= 0)
                        {
                            minLevels[i] = Math.Max(0, minLevels[i]);
                            refinements[i] = minLevels[i];             // Число шагов измельчения
                            minSteps[i] = Math.Max(1, minSteps[i]);
                            refinementStep[i] = minSteps[i];
                        }
                        else
                        {
                            // Расчет числа измельчений по диапазону, числу уровней и шагу
                            if (logScaled[i] != 0)   // Логарифмический поиск
                            {
                                // Example: range 0..100, divisions 10, step 1 gives 100/10/1 = 10.
                                // The log branch with base 2 stores (int)log2(10) = 3, and the
                                // linear branch stores 10. The count is written back into
                                // MinLevels, and MinSteps becomes 1.
                                refinements[i] = (int)Math.Log((upper[i] - lower[i]) / divisions[i] / steps[i], logBases[i]);
                            }
                            else	// Линейный поиск
                            {
                                refinements[i] = (int)((upper[i] - lower[i]) / divisions[i] / steps[i]);
                            }
                            refinementStep[i] = 1;
                            refinements[i] = Math.Max(0, refinements[i]);
                            minLevels[i] = refinements[i];
                            refinementStep[i] = Math.Max(1, refinementStep[i]);
                            minSteps[i] = refinementStep[i];
                        }
                        // The initial step is kept so every pass scales from it rather than from
                        // the previous pass's step.
                        baseSteps[i] = steps[i];
                        // Adding one refinement step gives every active parameter at least one
                        // pass; with 3 levels and step 1 the count becomes 4.
                        refinements[i] += refinementStep[i];
                    }
                }
                refinementDone = false;
                while (!refinementDone)
                {
                    // ------------------------------------------ 
                    // Установка шагов для текущего уровня измельчения
                    // ------------------------------------------
                    for (i = 0; i < count; i++)
                    {
                        // Each pass gives every parameter with levels left a step for that level
                        // and uses up refinementStep levels. A parameter that has run out keeps
                        // its last step while the others go on refining.
                        if (active[i] != 0 && refinements[i] > 0)
                        {
                            // The last pass may take fewer levels than the step, so the count
                            // lands exactly on zero.
                            if (refinements[i] < refinementStep[i])
                            {
                                refinementStep[i] = refinements[i];
                            }
                            if (logScaled[i] != 0)     // Логарифмический поиск
                            {
                                if (divisions[i] < 0)
                                {
                                    // Negative divisions cap the exponent at -divisions. After the
                                    // capped pass, the next passes go on down to the finest level.
                                    if (refinements[i] - refinementStep[i] <= -divisions[i])
                                    {
                                        steps[i] = baseSteps[i] * Math.Pow(logBases[i], refinements[i] - refinementStep[i]);
                                    }
                                    else
                                    {
                                        // Ограничение наибольшего шага
                                        steps[i] = baseSteps[i] * Math.Pow(logBases[i], -divisions[i]);
                                        // After the subtraction below, this leaves the count at
                                        // -divisions. Example: divisions -2, count 6: the first
                                        // pass uses base*b^2 and the count drops to 2, then b^1,
                                        // and finally b^0.
                                        refinements[i] = -divisions[i] + refinementStep[i];
                                    }
                                }
                                else
                                {
                                    // Example with base 2, count 4 and step 1: the passes use
                                    // base*8, base*4, base*2 and then base*1, the exponent falling
                                    // by one each pass.
                                    steps[i] = baseSteps[i] * Math.Pow(logBases[i], refinements[i] - refinementStep[i]);
                                }
                            }
                            else if (refinements[i] - refinementStep[i] > 1)
                            {
                                // Linear example with count 11 and step 1: the passes use base*10,
                                // base*9, ..., base*2, and then the base step for the last two
                                // passes.
                                steps[i] = baseSteps[i] * (refinements[i] - refinementStep[i]);
                            }
                            else
                            {
                                steps[i] = baseSteps[i];
                            }
                            refinements[i] -= refinementStep[i];
                        }
                    }
                    // Refinement ends after the pass in which no active parameter has levels left;
                    // that pass still runs its search below.
                    for (i = 0; i < count; i++)
                    {
                        if (active[i] != 0 && refinements[i] > 0)
                        {
                            break;
                        }
                    }
                    if (i == count)
                    {
                        refinementDone = true;   // Циклы измельчения завершены
                    }
                    // ----------------------- 
                    // Вычисления
                    // -----------------------
                    values[0] = -sign + current;
                    while (sign * current > sign * values[0])
                    {
                        values[0] = current;
                        if (abortFlag != 0 || abort != 0)
                        {
                            // Выход по прерыванию: сохранение рекорда
                            if (sign * values[0] > sign * values[1])
                            {
                                values[1] = values[0];
                                for (i = 0; i < count; i++)
                                {
                                    points[1, i] = points[0, i];
                                }
                            }
                            for (i = 0; i < count; i++)
                            {
                                result[i] = points[1, i];
                                args[i] = result[i];
                            }
                            return 0;
                        }
                        for (i = 0; i < count; i++)
                        {
                            // The pause check runs before every parameter; as above, abortFlag
                            // stays set, so the sweep returns at its next check.
                            if (pauseFlag != 0)
                            {
                                abortFlag = 1;  // Подтверждение перехода в режим прерывания
                                while (pauseFlag != 0)
                                {
                                    System.Threading.Thread.Sleep(1000); // 1 сек 
                                }
                            }
                            if (active[i] != 0)
                            {
                                // A cyclic parameter is scanned over its whole grid, lower, lower
                                // + step, up to upper, and the best strictly better value is kept.
                                // The other parameters stay at the reference point during the
                                // scan.
                                if (cyclic[i] != 0)
                                {
                                    // Циклический перебор значений параметра
                                    downValue = current;
                                    bestDown = points[0, i];
                                    // args[i] is the loop variable, so the objective sees each
                                    // grid value; the reference value is restored when this
                                    // parameter is done.
                                    for (args[i] = lower[i]; args[i] <= upper[i]; args[i] += steps[i])
                                    {
                                        if (abortFlag != 0 || abort != 0)
                                        {
                                            break;
                                        }
                                        value = function();
                                        if (sign * value > sign * downValue)
                                        {
                                            downValue = value;
                                            bestDown = args[i];
                                        }
                                    }
                                    if (sign * downValue > sign * current)
                                    {
                                        current = downValue;
                                        points[0, i] = bestDown;
                                    }
                                }
                                else if (type == SearchTypes.RandomNewtonDerivativeSearch)
                                {
                                    // Случайный поиск по методу Ньютона
                                    int k, maxSteps;
                                    double curvature, delta, slope, probe, probeNext;
                                    // The Newton step counts as converged once it moves less than
                                    // a tenth of the current grid step. At most 16 iterations run,
                                    // each costing three objective calls.
                                    double tolerance = steps[i] / 10.0;
                                    maxSteps = 16;
                                    double h = 1e-6;
                                    delta = 0.0;
                                    trial = args[i];
                                    args[i] = lower[i];
                                    // Both bounds are evaluated, so an optimum at the edge can win
                                    // even when the Newton iterations stay inside the range.
                                    downValue = function();
                                    args[i] = upper[i];
                                    upValue = function();
                                    // The Newton iteration starts from a random value, drawn the
                                    // same way as for random starts, not from the current point.
                                    if ((int)steps[i] == steps[i])
                                    {
                                        args[i] = random.Next(0, randomRange) % (int)((upper[i] - lower[i]) / steps[i] + 1.0) * steps[i] + lower[i];
                                    }
                                    else
                                    {
                                        // Непрерывное распределение для действительного параметра
                                        args[i] = (upper[i] - lower[i]) * random.Next(0, randomRange) / randomRange + lower[i];
                                    }
                                    for (k = 1; k <= maxSteps; k++)
                                    {
                                        probe = function();
                                        args[i] += h;
                                        probeNext = function();
                                        args[i] += h;
                                        double probeLast = function();
                                        // Forward differences over x, x+h and x+2h estimate the
                                        // first derivative, and the change between the two slopes
                                        // estimates the second. The step slope/curvature moves
                                        // toward a stationary point, whether maximum or minimum,
                                        // and the comparisons afterwards decide whether it is
                                        // kept.
                                        slope = (probeNext - probe) / h;
                                        probe = (probeLast - probeNext) / h;
                                        curvature = (probe - slope) / h;        // Оценка второй производной
                                        args[i] -= 2.0 * h;
                                        // Zero curvature ends the iteration; adding delta undoes
                                        // the previous move, which is zero on the first iteration.
                                        if (curvature == 0.0)
                                        {
                                            args[i] += delta;
                                            break;
                                        }
                                        delta = slope / curvature;
                                        // The proposed value args - delta is tested against upper
                                        // when it moves up (delta negative) and against lower when
                                        // it moves down. A step that would leave the range stops
                                        // the iteration at the current value.
                                        if ((delta < 0.0 ? upper[i] - (args[i] - delta) : args[i] - delta - lower[i]) < 0.0)
                                        {
                                            // Выход за границу области определения
                                            break;
                                        }
                                        args[i] -= delta;
                                        // When the step falls under the tolerance, the last small
                                        // move is undone, so the value kept is the one before it.
                                        if ((delta < 0.0 ? -delta : delta) < tolerance)
                                        {
                                            // Точность достигнута
                                            args[i] += delta;
                                            break;
                                        }
                                    }
                                    // ------------------------------------- 
                                    // Выбор лучшей точки
                                    // -------------------------------------
                                    probe = function();
                                    // The best of the Newton end point and the two bounds is
                                    // compared with current. On equal values the Newton point is
                                    // preferred over the lower bound, and the lower bound over the
                                    // upper.
                                    if (sign * downValue > sign * probe)
                                    {
                                        probe = downValue;
                                        args[i] = lower[i];
                                    }
                                    if (sign * upValue > sign * probe)
                                    {
                                        probe = upValue;
                                        args[i] = upper[i];
                                    }
                                    if (sign * probe > sign * current)
                                    {
                                        current = probe;        // Новый рекорд
                                        points[0, i] = args[i];
                                        // Every active coordinate of args is copied into the
                                        // reference point. They already hold the reference values,
                                        // because each parameter restores its own before the next
                                        // one runs.
                                        for (k = 0; k < count; k++)
                                        {
                                            if (active[k] != 0)
                                            {
                                                points[0, k] = args[k];
                                            }
                                        }
                                    }
                                    else
                                    {
                                        args[i] = trial;     // Возврат к исходному значению
                                    }
                                }
                                else
                                {
                                    // Покоординатный поиск
                                    origin = args[i];      // Сохранение исходного значения координаты
                                    downValue = current;
                                    bestDown = points[0, i];
                                    upValue = current;
                                    bestUp = points[0, i];
                                    tryUp = true;
                                    tryDown = true;
                                    // The walk first goes in the direction that last improved this
                                    // parameter. It keeps stepping while each new value is
                                    // strictly better than the last and stops at the bound.
                                    // CoordinateGradientSearch takes only one step, and if that
                                    // step improved, it skips the opposite direction.
                                    if (movingUp[i])
                                    {
                                        // Сначала движение в положительном направлении
                                        trial = origin + steps[i];
                                        // trial is advanced before the call, so the loop ends as
                                        // soon as the next value would pass upper; the first value
                                        // that does not improve ends the walk without being kept.
                                        while (trial <= upper[i])
                                        {
                                            if (abortFlag != 0 || abort != 0)
                                            {
                                                break;
                                            }
                                            args[i] = trial;
                                            trial += steps[i];
                                            value = function();
                                            if (!(sign * value > sign * upValue))
                                            {
                                                break;
                                            }
                                            upValue = value;
                                            bestUp = args[i];
                                            if (type == SearchTypes.CoordinateGradientSearch)
                                            {
                                                tryDown = false;    // Без проб в обратном направлении
                                                break;
                                            }
                                        }
                                        if (tryDown)
                                        {
                                            trial = origin - steps[i];
                                            while (trial >= lower[i])
                                            {
                                                if (abortFlag != 0 || abort != 0)
                                                {
                                                    break;
                                                }
                                                args[i] = trial;
                                                trial -= steps[i];
                                                value = function();
                                                if (!(sign * value > sign * downValue))
                                                {
                                                    break;
                                                }
                                                downValue = value;
                                                bestDown = args[i];
                                                if (type == SearchTypes.CoordinateGradientSearch)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        // Both directions are compared against current in turn, so
                                        // the better one wins; on a tie between them, the
                                        // direction tried second is kept, and movingUp records the
                                        // winner for the next sweep.
                                        if (tryDown && sign * downValue > sign * current)
                                        {
                                            current = downValue;
                                            points[0, i] = bestDown;
                                            movingUp[i] = false;
                                        }
                                        if (sign * upValue > sign * current)
                                        {
                                            current = upValue;
                                            points[0, i] = bestUp;
                                            movingUp[i] = true;
                                        }
                                    }
                                    else
                                    {
                                        // Сначала движение в отрицательном направлении
                                        trial = origin - steps[i];
                                        while (trial >= lower[i])
                                        {
                                            if (abortFlag != 0 || abort != 0)
                                            {
                                                break;
                                            }
                                            args[i] = trial;
                                            trial -= steps[i];
                                            value = function();
                                            if (!(sign * value > sign * downValue))
                                            {
                                                break;
                                            }
                                            downValue = value;
                                            bestDown = args[i];
                                            if (type == SearchTypes.CoordinateGradientSearch)
                                            {
                                                tryUp = false;            // Без проб в обратном направлении
                                                break;
                                            }
                                        }
                                        if (tryUp)
                                        {
                                            trial = origin + steps[i];
                                            while (trial <= upper[i])
                                            {
                                                if (abortFlag != 0 || abort != 0)
                                                {
                                                    break;
                                                }
                                                args[i] = trial;
                                                trial += steps[i];
                                                value = function();
                                                if (!(sign * value > sign * upValue))
                                                {
                                                    break;
                                                }
                                                upValue = value;
                                                bestUp = args[i];
                                                if (type == SearchTypes.CoordinateGradientSearch)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                        if (tryUp && sign * upValue > sign * current)
                                        {
                                            current = upValue;
                                            points[0, i] = bestUp;
                                            movingUp[i] = true;
                                        }
                                        if (sign * downValue > sign * current)
                                        {
                                            current = downValue;
                                            points[0, i] = bestDown;
                                            movingUp[i] = false;
                                        }
                                    }
                                }
                                // Resets this coordinate to the reference value, so the next
                                // parameter is probed from the reference point rather than from
                                // the last trial value.
                                args[i] = points[0, i];  // Возврат к параметру опорной точки
                            }
                        }
                    }
                }
                // values[0] equals current here, because the sweep loop exits only after a sweep
                // with no improvement; a start whose final value is strictly better than the
                // record replaces it.
                if (sign * values[0] > sign * values[1])
                {
                    // Сохранение рекорда после завершения старта
                    values[1] = values[0];
                    for (i = 0; i < count; i++)
                    {
                        points[1, i] = points[0, i];
                    }
                }
            }
            // ------------------------- 
            // Выход из мультистарта
            // -------------------------
            for (i = 0; i < count; i++)
            {
                // result and args both end on the best point over all starts, which with random
                // starts may come from an earlier start.
                result[i] = points[1, i];
                args[i] = result[i];
            }
            return 0;
        }

        /// <summary>
        /// maxDim below 1 becomes 1, and Dimension starts at the full capacity. By default every
        /// parameter is active and log-scaled with base 2, with zero divisions and levels,
        /// refinement step 1, and bounds and steps at zero.
        /// </summary>
        public HillClimber(int maxDim)
        {
            maxDim = Math.Max(1, maxDim);
            maxDimension = maxDim;
            dimension = maxDimension;
            point = new double[maxDimension];
            lowerBound = new double[maxDimension];
            upperBound = new double[maxDimension];
            stepSizes = new double[maxDimension];
            bestPoint = new double[maxDimension];
            logScaled = new byte[maxDimension];
            logBases = new double[maxDimension];
            divisions = new int[maxDimension];
            minLevels = new int[maxDimension];
            minSteps = new int[maxDimension];
            activeParams = new byte[maxDimension];
            resetFlags = new byte[maxDimension];
            discrete = new byte[maxDimension];
            for (int i = 0; i < maxDimension; i++)
            {
                point[i] = 0.0;
                lowerBound[i] = 0.0;
                upperBound[i] = 0.0;
                stepSizes[i] = 0.0;
                logScaled[i] = 1;
                logBases[i] = 2.0;
                divisions[i] = 0;
                minLevels[i] = 0;
                minSteps[i] = 1;
                activeParams[i] = 1;
                resetFlags[i] = 0;
                bestPoint[i] = 0.0;
                discrete[i] = 0;
            }
        }
        // -------------------------------- 
        // Деструктор класса
        // --------------------------------
        ~HillClimber()
        {
            // Only sets the abort flag, so a search still running on another thread stops at its
            // next abort check; Dispose releases nothing else.
            this.Dispose(false);
        }
        // ------------------------------------------------------------- 
        // Высвобождение ресурсов до вызова деструктора сборщиком мусора
        // -------------------------------------------------------------
        public void Dispose()
        {
            // Repeat calls, and the finalizer after this one, do nothing because disposed is
            // already set.
            this.Dispose(true);
        }
        // ------------------------------------- 
        // Защищенный метод деструктора класса
        // -------------------------------------
        protected virtual void Dispose(bool disposing)
        {
            // Both paths behave the same, because disposing is not read.
            if (!disposed)
            {
                // Прерывание вычислений
                abort = 1;
                disposed = true;
            }
        }
        // ------------------------------- 
        // Число оптимизируемых параметров
        // -------------------------------
        public int Dimension
        {
            get { return dimension; }
            // Values above the capacity are cut to maxDimension. Search processes only the first
            // Dimension entries of each array, though Start clamps all maxDimension entries.
            set { dimension = Math.Min(value, maxDimension); }
        }
        // --------------------- 
        // Номер объекта
        // ---------------------
        public int Id
        {
            get { return randomRestarts; }
            // Negative ids become 0; the value is only stored and returned.
            set { randomRestarts = Math.Max(0, value); }
        }
        // ------------------- 
        // Направление поиска (ненулевое значение - максимум)
        // -------------------
        public byte Direction
        {
            get { return direction; }
            set { direction = value; }
        }
        // --------------------------------------- 
        // Текущие значения параметров
        // ---------------------------------------
        public double[] Point
        { get { return point; } }
        // --------------------------------------- 
        // Нижние границы изменения параметров
        // ----------------------------------------
        public double[] LowerBound
        { get { return lowerBound; } }
        // --------------------------------------- 
        // Верхние границы изменения параметров
        // ---------------------------------------
        public double[] UpperBound
        { get { return upperBound; } }
        // ----------------------------------------
        // Начальные значения шагов изменения параметров
        // ---------------------------------------- 
        public double[] StepSizes
        { get { return stepSizes; } }
        // -------------------------------------------------- 
        // Флаги задания логарифмического изменения параметров
        // -------------------------------------------------- 
        public byte[] LogScaled
        { get { return logScaled; } }
        // -------------------------------------------------------- 
        // Основания логарифмов при задании логарифмического поиска
        // --------------------------------------------------------
        public double[] LogBases
        { get { return logBases; } }
        // --------------------------------------------- 
        // Число уровней разбиения диапазонов параметров
        // ---------------------------------------------
        public int[] Divisions
        { get { return divisions; } }
        // --------------------------------------
        // Числа измельчений поисковой сетки
        // --------------------------------------
        public int[] MinLevels
        { get { return minLevels; } }
        // --------------------------------------
        // Шаги измельчения поисковой сетки
        // --------------------------------------
        public int[] MinSteps
        { get { return minSteps; } }
        // -------------------------------------- 
        // Флаги задания оптимизации параметров
        // --------------------------------------
        public byte[] ActiveParams
        { get { return activeParams; } }
        // ------------------------------------------ 
        // Флаги циклического обхода сетки параметров
        // ------------------------------------------
        public byte[] ResetFlags
        { get { return resetFlags; } }
        // -------------------------------------
        // Лучшие найденные значения параметров
        // --------------------------------------
        public double[] BestPoint
        { get { return bestPoint; } }
        // ------------------------------------------------ 
        // Значение целевой функции в найденной точке
        // ------------------------------------------------
        public double FinalValue
        { get { return finalValue; } }
        // --------------------------------------------- 
        // Флаги случайного задания стартовых значений параметров
        // ---------------------------------------------
        public byte[] Discrete
        { get { return discrete; } }
        // --------------------- 
        // Признак выполнения случайного старта
        // ---------------------
        public byte InProgress
        {
            // Search sets this to 1 for each random start and waits until it is 0 again; the
            // objective can clear it through this property to accept the current draw.
            get { return inProgress; }
            set { inProgress = value; }
        }
        // ------------------------- 
        // Флаг прерывания
        // -------------------------
        public byte Abort
        {
            // Setting a nonzero value while Start runs makes Search stop at its next check and
            // return the best point so far; Dispose sets it as well.
            get { return abort; }
            set { abort = value; }
        }
        // ----------------------------- 
        // Флаг приостановки
        // -----------------------------
        public byte PauseRequested
        {
            // While this is nonzero the search sleeps in one-second steps. It also sets Abort, so
            // once released the run ends at the next abort check.
            get { return pauseRequested; }
            set { pauseRequested = value; }
        }
        // ---------------------------------- 
        // Целевая функция 
        // ---------------------------------- 
        // Вызов целевой функции
        private double EvaluateObjective()
        {
            // The objective receives this instance and reads the trial values from Point, which
            // Search changes before each call.
            return objectiveFunction(this);
        }
        // Свойство доступа к целевой функции
        public TargetFunctionCall ObjectiveFunction
        {
            get { return objectiveFunction; }
            set { objectiveFunction = value; }
        }
        // ----------------------------------- 
        // Лицензия оптимизатора
        // ----------------------------------- 
        public string PrimaryLicense
        {
            get
            {
                // The getter runs the stored-license lookup first, so reading it can change the
                // shared static state.
                CheckPrimaryLicense();
                return primaryLicense;
            }
            set
            {
                // An empty string clears the license for every instance; a value that fails
                // validation leaves the previous state untouched.
                if (value == "")
                {
                    primaryLicense = "";
                    primaryLicensed = false;
                    return;
                }
                // A non-empty return counts as valid: it becomes the stored license text and marks
                // the primary product licensed.
                string license = LicenseValidator.DecryptAndValidate(PrimaryProductId, value, ref primaryKey);
                if (license != "")
                {
                    primaryLicense = license;
                    primaryLicensed = true;
                }
            }
        }
        public string SecondaryLicense
        {
            get
            {
                CheckSecondaryLicense();
                return secondaryLicense;
            }
            set
            {
                if (value == "")
                {
                    secondaryLicense = "";
                    secondaryLicensed = false;
                    return;
                }
                // Same rules as the primary setter, applied to the secondary product's static
                // fields.
                string license = LicenseValidator.DecryptAndValidate(SecondaryProductId, value, ref primaryKey);
                if (license != "")
                {
                    secondaryLicense = license;
                    secondaryLicensed = true;
                }
            }
        }
        // ---------------------------------- 
        // Проверка лицензии
        // ----------------------------------
        private bool CheckPrimaryLicense()
        {
            // Once licensed, the static flag short-circuits every later call; an empty lookup
            // result means unlicensed and is retried on the next call.
            if (!primaryLicensed)
            {
                primaryLicense = licenseCheck.License(PrimaryProductId, primaryKey, Security.HardwareIdentifier.GetIdentifier(PrimaryProductId));
                if (primaryLicense == "")
                {
                    return false;
                }
                primaryLicensed = true;
                return true;
            }
            return true;
        }
        private bool CheckSecondaryLicense()
        {
            if (!secondaryLicensed)
            {
                // Same caching as CheckPrimaryLicense, for the secondary product id.
                secondaryLicense = licenseCheck.License(SecondaryProductId, secondaryKey, Security.HardwareIdentifier.GetIdentifier(SecondaryProductId));
                if (secondaryLicense == "")
                {
                    return false;
                }
                secondaryLicensed = true;
                return true;
            }
            return true;
        }
        // --------------------------------------- 
        // Вид поиска
        // --------------------------------------- 
        public SearchTypes SearchType
        {
            get { return searchType; }
            set { searchType = value; }
        }
        // ----------------------------------------------
        // Число стартов мультистарта
        // ----------------------------------------------
        public int MaxIterations
        {
            get { return maxIterations; }
            set
            {
                // Negative counts become 0, which gives a single start.
                maxIterations = value;
                // Проверка корректности значений
                if (maxIterations < 0) maxIterations = 0;
            }
        }
        // -------------------------------- 
        // Вычисление
        // -------------------------------- 
        public int Start()
        {
            // -----------------------------
            // Проверка лицензии
            // -----------------------------
            if (!CheckPrimaryLicense()) return LicenseExpired;
            // -------------------------------------- 
            // Проверка корректности задания входных данных
            // --------------------------------------
            if (objectiveFunction == null) return NoTargetFunction;
            if (dimension > maxDimension) return TooManyParameters;
            // Проверка обращения объекта к вычислителю
            if (running == 1) return Busy;
            // Регистрация вычислителя
            running = 1;
            // Приведение значений параметров к заданным диапазонам
            for (int i = 0; i < maxDimension; i++)
            {
                // All maxDimension entries are clamped, including unused ones beyond Dimension; if
                // lower is above upper, the lower bound wins because Max runs last. bestPoint
                // starts as a copy, so it holds the start point if the first random start is
                // interrupted.
                point[i] = Math.Min(point[i], upperBound[i]);
                point[i] = Math.Max(point[i], lowerBound[i]);
                bestPoint[i] = point[i];
            }
            try
            {
                // The instance arrays go in by reference: StepSizes ends with the step of the last
                // refinement pass, ResetFlags may be cleared, and Point and BestPoint both end at
                // the best point.
                int result = Search(ref direction, ref dimension, point, lowerBound, upperBound, stepSizes, activeParams, resetFlags, bestPoint, discrete, ref inProgress, ref abort, ref pauseRequested, new TargetFunctionCallRaw(EvaluateObjective), searchType, maxIterations);
                if (result == 0)
                {
                    // FinalValue is refreshed only on success, by one more objective call at the
                    // returned point; after an error code it keeps the previous run's value.
                    finalValue = EvaluateObjective();
                }
                // Снимаем регистрацию перед выходом из метода
                running = 0;
                return result;
            }
            catch (ArithmeticException ex)
            {
                // Exceptions from the objective or the search arithmetic end here;
                // ArithmeticException also covers DivideByZeroException and OverflowException.
                // running is reset on every exit path, so the instance can be started again.
                running = 0;
                Console.WriteLine("Exception caused by {0}", ex.ToString());
                return ArithmeticError;   // Вычислительная ошибка
            }
            catch (Exception ex)
            {
                running = 0;
                Console.WriteLine("Exception caused by {0}", ex.ToString());
                return UnexpectedError;   // Непредвиденная ошибка
            }
        }
        // ---------------------- 
        // Индикатор исполнения
        // ----------------------
        public byte RunState
        {
            get { return running; }
        }
        // -------------------------------- 
        // Вычисление с внешними данными
        // -------------------------------- 
        public int StartRaw(ref byte directionFlag, ref int count, double[] args, double[] lower, double[] upper, double[] steps, byte[] active, byte[] cyclic, double[] result, byte[] randomStart, ref byte inProgressFlag, ref byte abortFlag, ref byte pauseFlag, TargetFunctionCallRaw function, SearchTypes type, int restarts)
        {
            // Either product license is enough here, unlike Start, which needs the primary one;
            // the secondary is checked first.
            if (!CheckSecondaryLicense() && !CheckPrimaryLicense()) return LicenseExpired;
            if (running == 1) return Busy;
            // Nothing is clamped here, so the caller's arrays are used as given. The refinement
            // settings (LogScaled, LogBases, Divisions, MinLevels, MinSteps) still come from this
            // instance at the same indexes, and Search updates them.
            running = 1;
            try
            {
                int code = Search(ref directionFlag, ref count, args, lower, upper, steps, active, cyclic, result, randomStart, ref inProgressFlag, ref abortFlag, ref pauseFlag, function, type, restarts);
                if (code == 0)
                {
                    // The final value comes from the caller's delegate, at the point Search left
                    // in args.
                    finalValue = function();
                }
                running = 0;
                return code;
            }
            catch (ArithmeticException ex)
            {
                running = 0;
                Console.WriteLine("Exception caused by {0}", ex.ToString());
                return ArithmeticError;   // Вычислительная ошибка
            }
            catch (Exception ex)
            {
                running = 0;
                Console.WriteLine("Exception caused by {0}", ex.ToString());
                return UnexpectedError;   // Непредвиденная ошибка
            }
        }
    }
}
