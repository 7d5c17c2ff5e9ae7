using System;
using IModel = QuateTra.ISpline;

public sealed class ModelFactory
{
    public static IModel CreateModel()
    {
        return new App.Splines.SplineModel();
    }

    /// <summary>
    /// A count below 1 is raised to 1, and every slot holds a separate SplineModel.
    /// </summary>
    public static IModel[] CreateModels(int count)
    {
        count = Math.Max(1, count);
        IModel[] array = new IModel[count];
        for (int i = 0; i < array.Length; i++)
        {
            array[i] = new App.Splines.SplineModel();
        }
        return array;
    }
}
