using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Common base for activities and transitions. Exactly one of IsNode and IsTransition is
	/// expected to be true.
	/// </summary>
	[ComVisible(true)]
	[Guid("6A5D6E0F-D5B9-4615-AF32-3D9875DE17F7")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWFItemComIncoming
	{
        /// <summary>
        /// Определяет, выделен ли элемент 
        /// </summary>
		bool GetSelected();

        /// <summary>
        /// Выделить/убрать выделение элемента 
        /// </summary>
        void SetSelected(bool value);

        /// <summary>
        /// Удаляет элемент
        /// </summary>
        void Remove();

        /// <summary>
        /// Определятся ли элемент узлом или нет
        /// </summary>
		bool IsNode();

        /// <summary>
        /// Определятся ли элемент переходом или нет
        /// </summary>
        bool IsTransition();
		
        /// <summary>
        /// Получение значения атрибута элемента
        /// </summary>
		string GetId();

        /// <summary>
        /// Установка значения атрибута элемента
        /// </summary>
		void SetId(string value);

        /// <summary>
        /// Получение значения атрибута элемента
        /// </summary>
		string GetName();

        /// <summary>
        /// Установка значения атрибута элемента
        /// </summary>
        void SetName(string value);

        /// <summary>
        /// Обработка отмены редактирования заголовка элемента
        /// </summary>
		void EditNameCancel(bool save);

        /// <summary>
        /// Установка цвета текста элемента
        /// </summary>
        /// <param name="value">Строка в формате #rrggbb</param>
        void SetNameColor(string value);

        /// <summary>
        /// Установка шрифта для текста элемента
        /// </summary>
        void SetNameFont(string value);

        /// <summary>
        /// Получение пользовательских данных, связанных с элементом 
        /// (сопоставляет строковое значение строковому ключу)
        /// </summary>
        string GetUserdata(string key);

        /// <summary>
        /// Установка пользовательских данных, связанных с элементом 
        /// (сопоставляет строковое значение строковому ключу)
        /// </summary>
        void SetUserdata(string key, string value);

        /// <summary>
        /// Получение выпадающего списка
        /// </summary>
        IComboBoxWrapperComIncoming GetCombobox();

        void SetNameEditor(int value);

        /// <summary>
        /// Получение информации об элементе в формате XML
        /// </summary>
        string GetXML();
    }
}
