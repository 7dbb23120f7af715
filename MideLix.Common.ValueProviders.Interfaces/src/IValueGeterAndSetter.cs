namespace MideLix.Common.ValueProviders.Interfaces;

/// <summary>
/// Определяет интерфейс для поставщика и установщика значений
/// </summary>
/// <typeparam name="T">Тип исходного элемента</typeparam>
/// <typeparam name="TSource">Тип элемента-источника</typeparam>
/// <typeparam name="TValue">Тип значения для установки</typeparam>
public interface IValueGeterAndSetter<T, TSource, TValue> : IValueProvider<T, TValue>, IValueSetter<T, TValue>
{
    /// <summary>
    /// Свойство, содержащее экземпляр поставщика элементов.
    /// </summary>
    IValueProvider<T, TSource> ParameterProvider { get; set; }
}
