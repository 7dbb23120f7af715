namespace MideLix.Common.ValueProviders.Interfaces;

/// <summary>
/// Определяет интерфейс для установки конкретного значения, принадлежащего экземпляру реализованного класса
/// </summary>
/// <typeparam name="T">Тип устанавливаемого элемента</typeparam>
/// <typeparam name="TValue">Тип устанавливаемого значения</typeparam>
public interface IValueSetter<T, in TValue>
{
    /// <summary>
    /// Установка значения параметра <paramref name="item"/>
    /// </summary>
    /// <param name="item">Экземпляр элемента, которому устанавливается значение</param>
    /// <param name="value">Устанавливаемое значение</param>
    /// <returns>True, если значение было установлено успешно</returns>
    bool SetValue(T item, TValue value);
}
