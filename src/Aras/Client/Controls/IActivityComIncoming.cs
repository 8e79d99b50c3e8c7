using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
	/// <summary>
	/// Script-facing activity (node) in the diagram. It redeclares many IWFItemComIncoming members
	/// with new, so IDispatch callers see them on this interface too.
	/// </summary>
	[ComVisible(true)]
	[Guid("655E527B-9B57-4f08-A541-30BEF830CE14")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IActivityComIncoming: IWFItemComIncoming
	{
        /// <summary>
        /// Обработка отмены редактирования заголовка объекта
        /// </summary>
        new void EditNameCancel(bool save);

        /// <summary>
        /// Получение параметров заходящих переходов
        /// </summary>
		IListOfLinksWrapperComIncoming GetPredLinks();

        /// <summary>
        /// Получение списка выходящих переходов
        /// </summary>
        IListOfLinksWrapperComIncoming GetSuccLinks();

        /// <summary>
        /// Получение выпадающего списка
        /// </summary>
        new IComboBoxWrapperComIncoming GetCombobox();

        /// <summary>
        /// Получение информации об активности в формате XML
        /// </summary>
        string GetXML();

        /// <summary>
        /// Получение значения атрибута узла
        /// </summary>
        string GetId();

		/// <summary>
        /// Установка значения атрибута узла
        /// </summary>
        void SetId(string value);


        /// <summary>
        /// Получение цвета фона
        /// </summary>
        string GetBgColor();

        /// <summary>
        /// Установка цвета фона
        /// </summary>
        /// <param name="s">Строка в формате #rrggbb</param>
        void SetBgColor(string s);


        /// <summary>
        /// Получение значения атрибута узла
        /// </summary>
        string GetName();

        /// <summary>
        /// Установка значения атрибута узла
        /// </summary>
        void SetName(string value);

        /// <summary>
        /// Установка цвета текста узла
        /// </summary>
        /// <param name="value">Строка в формате #rrggbb</param>
        void SetNameColor(string value);

		/// <summary>
        /// Установка шрифта для текста узла
        /// </summary>
        void SetNameFont(string value);

        /// <summary>
        /// Получение X и Y координат
        /// </summary>
        IPointWrapperComIncoming GetXY();


		/// <summary>
        /// Определяет, выделен ли узел
        /// </summary>
		new bool GetSelected();

        /// <summary>
        /// Выделить/убрать выделение узла
        /// </summary>
        new void SetSelected(bool value);

        /// <summary>
        /// Удаляет узел
        /// </summary>
        new void Remove();

        /// <summary>
        /// Определятся ли элемент узлом или нет
        /// </summary>
		new bool IsNode();

		/// <summary>
		/// Redeclared from IWFItemComIncoming so that it appears on this dispatch interface.
		/// </summary>
		new bool IsTransition();

        /// <summary>
        /// Перемещает узел на указанные координаты
        /// </summary>
        /// <param name="xCor">Координаты узла</param>
        /// <param name="yCor">Координаты узла</param>
        void MoveTo(int xCor, int yCor);

        /// <summary>
        /// Получение путь к файлу с картинкой узла
        /// </summary>
		string GetImageSrc();

        /// <summary>
        /// Установка пути к файлу с картинкой узла
        /// </summary>
        void SetImageSrc(string value);

        /// <summary>
        /// Получение значения атрибута "src" тэга "image" (путь к файлу с картинкой узла)
        /// для активности
        /// </summary>
        string GetImageId();

        /// <summary>
        /// Получение пользовательских данных, связанных с узлом (сопоставляет строковое значение строковому ключу)
        /// </summary>
        new string GetUserdata(string key);

        /// <summary>
        /// Установка пользовательских данных, связанных с узлом (сопоставляет строковое значение строковому ключу)
        /// </summary>
        new void SetUserdata(string key, string value);
		
        /// <summary>
        /// Добавить элемент списка в маску активности
        /// </summary>
        void AddList(string listId);

        /// <summary>
        /// Removes the list element that was added to the activity mask with AddList.
        /// </summary>
        void RemoveList(string listId);

        /// <summary>
        /// Получение пользовательских данных переданного элемента списка, 
        /// связанного с маской активности (сопоставляет строковое значение строковому ключу)
        /// </summary>
        string GetListUserdata(string listId, string key);

        /// <summary>
        /// Установка пользовательских данных переданного элемента списка, 
        /// связанного с маской активности (сопоставляет строковое значение строковому ключу)
        /// </summary>
        void SetListUserdata(string listId, string key, string value);

        /// <summary>
        /// Получение второй надписи, расположенной под названием активности
        /// </summary>
		string GetLabel1();

        /// <summary>
        /// Установка второй надписи, расположенной под названием активности
        /// </summary>
		void SetLabel1(string value);

        /// <summary>
        /// Получение третьей надписи, расположенной под названием активности
        /// </summary>
		string GetLabel2();

        /// <summary>
        /// Установка третьей надписи, расположенной под названием активности
        /// </summary>
		void SetLabel2(string value);

        /// <summary>
        /// Получение пользовательской маска для активности
        /// </summary>
		string GetMask(int idx);

        /// <summary>
        /// Установка пользовательской маски для активности
        /// </summary>
        void SetMask(int idx, string img);
    }
}
