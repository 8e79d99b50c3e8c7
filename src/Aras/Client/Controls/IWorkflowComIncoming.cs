using System;
using System.Runtime.InteropServices;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Main dispatch interface of the workflow editor for the host script.
    /// </summary>
    [Guid("A348ABB2-D1DA-4e61-888D-DA75CB96E2E0")]
    [ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface IWorkflowComIncoming
	{
        /// <summary>
        /// Получение и установка документа из XML-строки
        /// </summary>
        string XmlDoc
        {
            get;
            set;
        }

        /// <summary>
        /// Получение выделенного элемента
        /// </summary>
        IWFItemComIncoming HighlightedItem
        {
            get;
        }

        /// <summary>
        /// Получение и установка URI для HTML-документа
        /// </summary>
        string HTMLDocumentUri
        {
            get;
            set;
        }

        /// <summary>
        /// Получение и установка базового URI для HTML-документа
        /// </summary>
		string BaseUri
        {
            get;
            set;
        }

        /// <summary>
        /// Добавление нового узла
        /// </summary>
		IActivityComIncoming AddNode(string id);

        /// <summary>
        /// Добавление в сбой объект указанного объекта item
        /// </summary>
        void AddItem(IWFItemComIncoming item);

        /// <summary>
        /// Добавление нового перехода в список переходов и 
        /// в сбой объект
        /// </summary>
		ILinkComIncoming AddTransition(string id, string src, [Optional] object dest);

		/// <summary>
		/// Clears the diagram.
		/// </summary>
		void Clear();
		/// <summary>
		/// Deletes every item from the diagram.
		/// </summary>
		void DeleteAllItems();

        /// <summary>
        /// Удаляет указанный объект
        /// </summary>
		void DeleteItem(IWFItemComIncoming item);

        /// <summary>
        /// Определяет, необходимо ли выводить контекстное меню
        /// </summary>
        void EnablePopup(bool b);

        /// <summary>
        /// Получение информации об активности с указанным id
        /// </summary>
		IActivityComIncoming GetNode(string id);

        /// <summary>
        /// Получение координат, в которых было вызвано контекстное меню
        /// </summary>
        IPointWrapperComIncoming GetPopupLocation();

        /// <summary>
        /// Получение контекстного меню
        /// </summary>
        IContextMenuWrapperComIncoming GetMenu();

        /// <summary>
        /// Получение перехода под указанным id
        /// </summary>
        ILinkComIncoming GetTransition(string id);

        /// <summary>
        /// Получение выделенного перехода
        /// </summary>
		ILinkComIncoming GetSelectedTransition();

        /// <summary>
        /// Получение выделенной активности
        /// </summary>
		IActivityComIncoming GetSelectedNode();

        /// <summary>
        /// Получение xml-строки документа
        /// </summary>
        string GetXML();

        /// <summary>
        /// Загрузка xml-документа
        /// </summary>
        void Load(string doc);
	}
}
