using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Script-facing transition between two activities, made of segments set by coordinates.
	/// </summary>
	[ComVisible(true)]
	[Guid("5DC4101B-016F-4751-BB76-51652384B839")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ILinkComIncoming: IWFItemComIncoming
	{
        /// <summary>
        /// Добавление сегмента в переданные координаты
        /// </summary>
		void AddSegment(int x, int y);

        /// <summary>
        /// Перемещение перехода на переданное смещение
        /// </summary>
		void MoveName(IPointWrapperComIncoming p);

        /// <summary>
        /// Обработка отмены редактирования заголовка объекта
        /// </summary>
		new void EditNameCancel(bool save);

        /// <summary>
        /// Получение активности-источника
        /// </summary>
		IActivityComIncoming GetSourceActivity();

        /// <summary>
        /// Получение активности-приемника
        /// </summary>
        IActivityComIncoming GetDestinationActivity();

        /// <summary>
        /// Получение выпадающего списка
        /// </summary>
		new IComboBoxWrapperComIncoming GetCombobox();

        /// <summary>
        /// Вставка сегмента в переданные координаты
        /// </summary>
		void InsertSegment(int x, int y);

        /// <summary>
        /// Получение информации об переходе в формате XML
        /// </summary>
		string GetXML();

        /// <summary>
        /// Определяет, выделен ли переход
        /// </summary>
		new bool GetSelected();

        /// <summary>
        /// Получение значения атрибута перехода
        /// </summary>
		string GetId();

        /// <summary>
        /// Установка значения атрибута перехода
        /// </summary>
		void SetId(string value);

        /// <summary>
        /// Получение значения атрибута перехода
        /// </summary>
		string GetName();

        /// <summary>
        /// Установка значения атрибута перехода
        /// </summary>
        void SetName(string value);

        /// <summary>
        /// Получение все сегментов перехода
        /// </summary>
		string GetAllSegments();

        /// <summary>
        /// Получение координаты заголовка
        /// </summary>
		IPointWrapperComIncoming GetNameXY();

        /// <summary>
        /// Удаление сегмента, находящегося в переданных координатах
        /// </summary>
		void RemoveSegment(int x, int y);

        /// <summary>
        /// Проверка, был ли щелчок мыши по сегменту перехода
        /// </summary>
		bool IsSegmentClicked(int x, int y);

        /// <summary>
        /// Получение атрибута цвета перехода
        /// </summary>
		string GetColor();

        /// <summary>
        /// Установка цвета текста перехода
        /// </summary>
        /// <param name="value">Строка в формате #rrggbb</param>
		void SetColor(string value);

        /// <summary>
        /// Установка активности-приемника
        /// </summary>
        /// <param name="value">Активность-приемник</param>
		void SetDestinationActivity(IActivityComIncoming value);

        /// <summary>
        /// Установка активности-источника
        /// </summary>
        /// <param name="value">Активность-источник</param>
		void SetSourceActivity(IActivityComIncoming value);

		/// <summary>
		/// Redeclared from the base interface so IDispatch callers can reach it on this interface.
		/// </summary>
		new void SetNameColor(string value);
		new void SetNameFont(string value);

		/// <summary>
        /// Выделить/убрать выделение перехода
        /// </summary>
		new void SetSelected(bool value);		

		/// <summary>
		/// The next three members are redeclared for dispatch in the same way.
		/// </summary>
		new void Remove();
		new bool IsNode();
		new bool IsTransition();

        /// <summary>
        /// Получение пользовательских данных, связанных с переходом 
        /// (сопоставляет строковое значение строковому ключу)
        /// </summary>
		new string GetUserdata(string key);

        /// <summary>
        /// установка пользовательских данных, связанных с переходом
        /// (сопоставляет строковое значение строковому ключу)
        /// </summary>
        new void SetUserdata(string key, string value);
    }
}
