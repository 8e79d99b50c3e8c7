/*
 * Defines the persisted entities for a form-based workflow, stored through Castle ActiveRecord. A
 * Flow owns one Form and an ordered list of Nodes. A View filters the Form's Documents through
 * ViewConditions, each built from a Field and an Operator. A Work instance moves a Document
 * through the Flow's Nodes one step at a time, keeping one WorkNodeLog per node that tracks
 * signed/unsigned and read/unread actors, and appending a WorkLog row on each move forward or
 * back. Start must run before Next, Prev, SignBy or NotifyReaders, since those use the
 * WorkNodeLogs that Start creates. A standalone Crypt helper turns strings into hex-encoded
 * TripleDES ciphertext and back.
 */
using System;
using System.Text;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Rules;
using Castle.ActiveRecord;
using NHibernate.Expression;

namespace workflow.Models
{
    /// <summary>
    /// Workflow definition cached read-write; Name is unique and limited to 22 characters, a limit
    /// Clone checks again for generated names.
    /// </summary>
    [ActiveRecord("Flow",Cache=CacheEnum.ReadWrite)]
    public class Flow : ActiveRecordBase<Flow>
    {
		#region fields				
        private string _name;
        private int _id;
        private Form _form;
        /// <summary>
        /// Starts as an empty list so Save and Clone can iterate Nodes on a new Flow that has never
        /// been loaded.
        /// </summary>
        private IList<Node> _nodes = new List<Node>();
        private Person _author = null;
		
		#endregion
			
		#region Constructors
		public Flow()
		{
		}
		
		#endregion
		#region properities Id
		[	 PrimaryKey(Column = "Id")]
		public int Id
		{
			get {return this._id;}
			set {this._id = value;}	
		}
		#endregion
		#region properities Author
		[BelongsTo("AuthorId")]
		public  Person Author
		{
			get {return this._author;}
			set {this._author = value;}	
		}
		#endregion
		#region properities Name
		[	 Property("Name" , Length = 22, Unique = true)]
		public  string Name
		{
			get {return this._name;}
			set {this._name = value;}	
		}
		#endregion
        #region properities Form
		/// <summary>
		/// One-to-one with Form, joined through the Form's Flow property; deleting the Flow
		/// cascades to its Form.
		/// </summary>
		[OneToOne(ForeignKey = "FlowId", PropertyRef = "Flow",Cascade=CascadeEnum.Delete)]
        public Form Form 
        {
			get {return this._form;}
			set {this._form = value;}	
        }

		#endregion
        #region properities Nodes
		/// <summary>
		/// Nodes load lazily, sorted by RunOrder; Work depends on this order, treating index 0 as
		/// the first step and index + 1 as the next.
		/// </summary>
		[HasMany(typeof(Node),Table="Node",ColumnKey="FlowId",OrderBy="RunOrder",Cascade=ManyRelationCascadeEnum.Delete,Lazy=true)]
        public IList<Node> Nodes
        {
			get {return this._nodes;}
			set {this._nodes = value;}	
        }

		#endregion
        #region Save
        /// <summary>
        /// Saves the flow first so it has an Id, then saves each node explicitly, because the Nodes
        /// mapping cascades only deletes.
        /// </summary>
        public override void Save()
        {
            base.Save();
            foreach (Node node in Nodes)
            {
                node.Save();
            }
        }
        #endregion
        #region Clone
        /// <summary>
        /// Builds a persisted copy in a fixed order: save the new flow to get an Id, create and
        /// save a Form pointing at it, attach and save each cloned node, then move every field of
        /// the cloned nodes onto the new form. The final Save writes the flow and its nodes again.
        /// </summary>
        public Flow Clone()
        {
            Flow flow = new Flow();
            flow._id = 0;
            flow._name = this.GetCloneName(this._name);
            // The length check comes before any save, so a generated name that is too long writes
            // nothing to the database.
            if (flow._name.Length > 22)
                throw new Exception(string.Format("克隆后的名称超过22个字，克隆失败！"));
            // A fresh list keeps the copy from sharing the source flow's node collection.
            flow.Nodes = new List<Node>();
            flow.Save();
            Form form = new Form();
            form.Name = flow.Name;
            form.Flow = flow;
            form.Save();
            flow.Form = form;
            foreach (Node node in this.Nodes)
            {
                Node cNode = node.Clone();
                cNode.Flow = flow;
                flow.Nodes.Add(cNode);
                cNode.Save();
            }

            foreach (Node node in flow.Nodes)
            {
                // Each cloned node's fields are re-pointed at the new form and added to its
                // Fields, so the copy's fields belong to the new form.
                foreach (Field field in node.Fields)
                {
                    field.Form = form;
                    form.Fields.Add(field);
                    field.Save();
                }
            }
            flow.Save();
            return flow;

        }
        /// <summary>
        /// Appends a fixed suffix to the name and tries it bare, then with 1, 2, 3 and so on, until
        /// no Flow has that name. For example, if "&lt;name&gt;_克隆" and "&lt;name&gt;_克隆1" both
        /// exist, the result is "&lt;name&gt;_克隆2". Each attempt runs one query.
        /// </summary>
        private string GetCloneName(string name)
        {
            string result = string.Empty;
            bool isFree = false;
            name = name + "_克隆";
            int suffix = 0;
            while (!isFree)
            {
                if (suffix == 0)
                {
                    result = name;
                }
                else
                {
                    result = name + suffix.ToString();
                }
                // A name is free only when the query by Name returns zero rows; suffix is
                // incremented after the check, so the first try uses no number.
                isFree = Flow.FindAllByProperty("Name", result).Length == 0;
                suffix++;
            }
            return result;
        }
        #endregion
        #region GetCount
        public static int GetCount()
        {
            return Count();
        }
        #endregion
    }

    #region View视图
    /// <summary>
    /// A saved filter over the Documents of one Form, together with the columns used to show them.
    /// </summary>
    [ActiveRecord("aView")]
    public class View : ActiveRecordBase<View>
    {
		#region fields				
		private Person _author = null;
		private string _name = "";

		private Form _form = null;
		private int _id;
        private IList<ViewColumn> _columns = new List<ViewColumn>();
        private IList<ViewCondition> _conditions = new List<ViewCondition>();
        /// <summary>
        /// Reused buffer that the Documents getter clears and refills on every read.
        /// </summary>
        private IList<Document> _documents = new List<Document>();
        #endregion
			
		#region Constructors
		public View()
		{
		}
		
		#endregion
		#region properities Author
		[BelongsTo("AuthorId")]
		public  Person Author
		{
			get {return this._author;}
			set {this._author = value;}	
		}
		#endregion
		#region properities Id
		[	 PrimaryKey(Column = "Id")]
		public int Id
		{
			get {return this._id;}
			set {this._id = value;}	
		}
		#endregion
		#region properities Name
		[	 Property("Name")]
		public  string Name
		{
			get {return this._name;}
			set {this._name = value;}	
		}
		#endregion
		#region properities Form
        [BelongsTo("FormId")]
        public Form Form 
        {
			get {return this._form;}
			set {this._form = value;}	
        }

		#endregion

        #region properities Columns
        [HasMany(typeof(ViewColumn),ColumnKey="ViewId",Table="ViewColumn", Cascade=ManyRelationCascadeEnum.Delete,Lazy=true)]
        public IList<ViewColumn> Columns
        {
            get { return this._columns; }
            set { this._columns = value; }	
        }
		#endregion
        #region properities Conditions
        [HasMany(typeof(ViewCondition), ColumnKey = "ViewId", Table = "ViewCondition", Cascade = ManyRelationCascadeEnum.Delete, Lazy = true)]
        public IList<ViewCondition> Conditions
        {
            get { return this._conditions; }
            set { this._conditions = value; }
        }
		#endregion

        #region IsMatch
        /// <summary>
        /// Returns true only if the document passes every condition, so the conditions are ANDed
        /// together. A view with no conditions matches every document; each test is delegated to
        /// Document.IsMatch.
        /// </summary>
        public bool IsMatch(Document doc)
        {
            foreach (ViewCondition vCond in this._conditions)
            {
                if (!doc.IsMatch(vCond))
                    return false; 
            }
            return true;
        }
        #endregion

        #region properities Documents
        /// <summary>
        /// Not mapped to a column. Each read queries all Documents whose Form equals this view's
        /// Form and keeps those passing IsMatch. Because the same list instance is cleared and
        /// refilled, a list kept from an earlier read changes on the next read.
        /// </summary>
        public IList<Document> Documents
        {
            get
            {
                _documents.Clear();
                Document[] docs = Document.FindAll(Expression.Eq("Form", this.Form));
                for (int i = 0; i < docs.Length; i++)
                {
                    if (IsMatch(docs[i]))
                    {
                        _documents.Add(docs[i]);
                    }
                }
                return this._documents;
            }
        }
        #endregion

        #region GetCount
        public static int GetCount()
        {
            return Count();
        }
        #endregion
    }
    #endregion

    #region ViewCondition视图条件
    /// <summary>
    /// One filter predicate: a Field, an Operator, and a comparison value stored as text in column
    /// aValue.
    /// </summary>
    [ActiveRecord("ViewCondition")]
    public class ViewCondition : ActiveRecordBase<ViewCondition>
    {
		#region fields				
		private int _id;
		private Field _field = null;
		private Operator _operator = null;
		private string _value = "";
		
		#endregion
			
		#region Constructors
		public ViewCondition()
		{
		}
		
		#endregion
		#region properities Id
		[	 PrimaryKey(Column = "Id")]
		public int Id
		{
			get {return this._id;}
			set {this._id = value;}	
		}
		#endregion
		#region properities Field
		[BelongsTo("FieldId")]
		public  Field Field
		{
			get {return this._field;}
			set {this._field = value;}	
		}
		#endregion
		#region properities Operator
		[BelongsTo("OperatorId")]
		public Operator Operator
		{
			get {return this._operator;}
			set {this._operator = value;}	
		}
		#endregion
		#region properities Value
		[	 Property("aValue")]
		public  string Value
		{
			get {return this._value;}
			set {this._value = value;}	
		}

        #endregion

    }
	#endregion

    #region ViewColumn视图栏位
    /// <summary>
    /// Display settings for one Field shown as a column of a View.
    /// </summary>
    [ActiveRecord("ViewColumn")]
    public class ViewColumn : ActiveRecordBase<ViewColumn>
    {
		#region fields				
		private int _id;
		private Field _field = null;
		private bool _showtotal = false;
		private string _displaylabel = "";
		private int _width = 0;
		
		#endregion
			
		#region Constructors
		public ViewColumn()
		{
		}
		
		#endregion
		#region properities Id
		[	 PrimaryKey(Column = "Id")]
		public int Id
		{
			get {return this._id;}
			set {this._id = value;}	
		}
		#endregion
		#region properities Field
		[BelongsTo("FieldId")]
		public  Field Field
		{
			get {return this._field;}
			set {this._field = value;}	
		}
		#endregion
		#region properities ShowTotal
		[	 Property("ShowTotal")]
		public  bool ShowTotal
		{
			get {return this._showtotal;}
			set {this._showtotal = value;}	
		}
		#endregion
		#region properities DisplayLabel
		[	 Property("DisplayLabel")]
		public  string DisplayLabel
		{
			get {return this._displaylabel;}
			set {this._displaylabel = value;}	
		}
		#endregion
		#region properities Width
		[	 Property("Width")]
		public  int Width
		{
			get {return this._width;}
			set {this._width = value;}	
		}
		#endregion
	}
	#endregion
    
    #region Operator
    /// <summary>
    /// Lookup row pairing an OperatorType with a display label; ToString returns the label so bound
    /// lists show it.
    /// </summary>
    [ActiveRecord("Operator")]
    public class Operator : ActiveRecordBase<Operator>
    {
		#region fields				
		private int _id;
		private OperatorType _type;
		private string _displaylabel = "";
		#endregion
			
		#region Constructors
		public Operator()
		{
		}
		
		#endregion
		#region properities Id
		[	 PrimaryKey(Column = "Id")]
		public int Id
		{
			get {return this._id;}
			set {this._id = value;}	
		}
		#endregion
		#region properities Type
		[	 Property("aType")]
		public  OperatorType Type
		{
			get {return this._type;}
			set {this._type = value;}	
		}
		#endregion
		#region properities DisplayLabel
		[	 Property("DisplayLabel")]
		public  string DisplayLabel
		{
			get {return this._displaylabel;}
			set {this._displaylabel = value;}	
		}


        #endregion

        #region  ToString 

        public override string ToString()
        {
            return _displaylabel;
        }

        #endregion

        #region InitFirmData
        /// <summary>
        /// Seeds the six operator rows only when the table is empty. If even one Operator row
        /// exists, nothing is added, so repeated calls insert no duplicates.
        /// </summary>
        public static void InitFirmData()
        {
            if (Count(typeof(Operator)) > 0) return;

                Operator firmData = new Operator();
                firmData.Type = OperatorType.LessThan;
                firmData.DisplayLabel = "小于";
                firmData.Save();
                firmData = new Operator();
                firmData.Type = OperatorType.LargeThan;
                firmData.DisplayLabel = "大于";
                firmData.Save();
                firmData = new Operator();
                firmData.Type = OperatorType.Contains;
                firmData.DisplayLabel = "包含";
                firmData.Save();
                firmData = new Operator();
                firmData.Type = OperatorType.Equals;
                firmData.DisplayLabel = "等于";
                firmData.Save();
                firmData = new Operator();
                firmData.Type = OperatorType.LargeEqualThan;
                firmData.DisplayLabel = "大于等于";
                firmData.Save();
                firmData = new Operator();
                firmData.Type = OperatorType.LessEqualThan;
                firmData.DisplayLabel = "小于等于";
                firmData.Save();
        }
        #endregion
    }
    #endregion
	
    /// <summary>
    /// 加密解密类
    /// 
    /// 使用方法：
    /// Crypt.Encrypt("123abc我们");
    /// </summary>
    public class Crypt
    {
        /// <summary>
        /// byte[] => Hex String， 加密/解密返回的byte[],应该先转化成Hex后再做字符串处理
        /// </summary>
        public static string ByteArrayToHex(byte[] bytes)
        {
            // Each byte becomes two lowercase hex digits, for example 10 becomes "0a", so the
            // output is twice as long as the input.
            StringBuilder hexString = new StringBuilder();
            for (int counter = 0; counter < bytes.Length; counter++)
            {
                hexString.Append(bytes[counter].ToString("x2"));
            }
            return hexString.ToString();
        }
        /// <summary>
        /// Hex  => Byte Array, byte[]
        /// </summary>
        public static byte[] HexToByteArray(string hex)
        {
            // Reads the string in two-character pairs. With odd-length input the last character is
            // dropped: "0a1" gives one byte, 10. Non-hex characters make byte.Parse throw a
            // FormatException.
            int numberChars = hex.Length / 2;
            byte[] bytes = new byte[numberChars];
            for (int i = 0; i < numberChars; i++)
            {
                bytes[i] = byte.Parse(hex.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }
            return bytes;
        }

        /// <summary>
        /// 加密
        /// </summary>
        public static byte[] EncryptToByteArray(string str)
        {
            // Encodes the text as UTF-8, then writes it through a TripleDES encryptor into memory.
            byte[] toEncryptByteArray = new UTF8Encoding().GetBytes(str);
            using (MemoryStream mStream = new MemoryStream())
            {
                using (CryptoStream cStream = new CryptoStream(mStream, new TripleDESCryptoServiceProvider().CreateEncryptor(Key(), Iv()), CryptoStreamMode.Write))
                {
                    cStream.Write(toEncryptByteArray, 0, toEncryptByteArray.Length);
                    // FlushFinalBlock writes the padded last block; without it, ToArray would
                    // return ciphertext missing its final block.
                    cStream.FlushFinalBlock();
                    return mStream.ToArray();
                }
            }
        }
        public static string Encrypt(string str)
        {
            // Null or empty input returns an empty string instead of ciphertext, and Decrypt maps
            // empty back to empty, so the pair round-trips.
            if (string.IsNullOrEmpty(str)) return string.Empty;
            return ByteArrayToHex(EncryptToByteArray(str));
        }


        /// <summary>
        /// 解密
        /// </summary>
        public static string DecryptFromByteArray(byte[] data)
        {
            using (MemoryStream mStream = new MemoryStream(data))
            {
                using (CryptoStream cStream = new CryptoStream(mStream, new TripleDESCryptoServiceProvider().CreateDecryptor(Key(), Iv()), CryptoStreamMode.Read))
                {
                    // The buffer is sized to the ciphertext length, which is never shorter than
                    // the decrypted plaintext; only the len bytes actually read are decoded as
                    // UTF-8.
                    byte[] tmp = new byte[data.Length];
                    int len = cStream.Read(tmp, 0, tmp.Length);
                    return new UTF8Encoding().GetString(tmp, 0, len);
                }
            }
        }
        public static string Decrypt(string hex)
        {
            // Reverses Encrypt: hex to bytes, then decrypt with the same key and IV.
            if (string.IsNullOrEmpty(hex)) return string.Empty;
            return DecryptFromByteArray(HexToByteArray(hex));
        }


        /// <summary>
        /// 密钥，24位 byte[]，取自配置项 CryptKey（Base64）
        /// </summary>
        private static byte[] Key()
        {
            // Read from the CryptKey app setting on every call. A missing setting makes
            // Convert.FromBase64String throw ArgumentNullException, and the decoded bytes must be
            // a key length that TripleDES accepts.
            return Convert.FromBase64String(ConfigurationManager.AppSettings["CryptKey"]);
        }

        /// <summary>
        /// Iv密钥 ，8位 byte[]
        /// </summary>
        private static byte[] Iv()
        {
            // The same constant IV is used for encryption and decryption, which is needed for
            // Decrypt to reverse Encrypt; its 8 bytes match the TripleDES block size.
            return new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        }

    }
    
    #region Work工作实例(已完成)
    /// <summary>
    /// One running instance of a Flow over a Document. CurrentNode being null together with
    /// IsCompleted being true marks a finished work.
    /// </summary>
    [ActiveRecord("aWork")]
    public class Work : ActiveRecordBase<Work>
    {
		#region fields				
		private DateTime _createddate;
		private DateTime _modifieddate;
		private Form _form = null;
		private Person _author;
		
		private Document _document = null;
		private Node _node = null;
		private Flow _flow = null;
        private bool _iscompleted = false;
        private int _id = 0;
        private string _subject = "";
        /// <summary>
        /// Untyped list that holds WorkLog rows, written by WriteWorkLog.
        /// </summary>
        private IList _worklog = new List<WorkLog>();
        private IList _workNodeLogs = new List<WorkNodeLog>();
		#endregion
			
		#region Constructors
		public Work()
		{
		}

		/// <summary>
		/// Stores the form that Start attaches to the document. The parameterless constructor
		/// leaves both dates at their default values.
		/// </summary>
		public Work(Form form)
		{
			this._form = form;
			this._createddate = DateTime.Now;
			this._modifieddate = DateTime.Now;
		}
		#endregion
		#region properities Id
		[	 PrimaryKey(Column = "Id")]
		public int Id
		{
			get {return this._id;}
			set {this._id = value;}	
		}
		#endregion
		#region properities Subject
		[	 Property("Subject")]
		public  string Subject
		{
			get {return this._subject;}
			set {this._subject = value;}	
		}
		#endregion
		#region properities IsCompleted
		[	 Property("IsCompleted")]
		public  bool IsCompleted
		{
			get {return this._iscompleted;}
			set {this._iscompleted = value;}	
		}
		#endregion
		#region properities CreatedDate
		[ Property("CreatedDate")]
		public  DateTime CreatedDate
		{
			get {return this._createddate;}
			set {this._createddate = value;}	
		}
		#endregion
		#region properities ModifiedDate
		[ Property("ModifiedDate")]
		public  DateTime ModifiedDate
		{
			get {return this._modifieddate;}
			set {this._modifieddate = value;}	
		}
		#endregion
		#region properities Flow
		[BelongsTo("FlowId")]
		public  Flow Flow
		{
			get {return this._flow;}
			set {this._flow = value;}	
		}
		#endregion
		#region properities Document
		[BelongsTo("DocumentId", Cascade = CascadeEnum.Delete)]
		public  Document Document
		{
			get {return this._document;}
			set {this._document = value;}	
		}
		#endregion
		#region properities CurrentNode
		[BelongsTo("NodeId")]
		public  Node CurrentNode
		{
			get {return this._node;}
			set {this._node = value;}	
		}
		#endregion
		#region properities Author
		[BelongsTo("AuthorId")]
		public  Person Author
		{
			get {return this._author;}
			set {this._author = value;}	
		}
		#endregion
    
		#region properities WorkLogs
		[HasMany(typeof(WorkLog), ColumnKey = "WorkId", Table="WorkLog", Lazy = true, Cascade = ManyRelationCascadeEnum.Delete, BatchSize = 20)]
        public IList WorkLogs 
        {
			get {return this._worklog;}
			set {this._worklog = value;}	
        }
		#endregion
    
		#region properities WorkNodeLogs
		[HasMany(typeof(WorkNodeLog), ColumnKey = "WorkId",Table="WorkNodeLog", Cascade = ManyRelationCascadeEnum.Delete, Lazy = true)]
        public IList WorkNodeLogs
        {
			get {return this._workNodeLogs;}
			set {this._workNodeLogs = value;}	
        }

		#endregion
	
        #region properities 计算字符串型

        public string FlowName
        {
            get { return _flow.Name; }
        }
        public string FormName
        {
            // Reads the name through the Document rather than _form, because _form has no mapping
            // and is only set by the Form constructor.
            get { return _document == null ? "<未设置>" : _document.Form.Name; }
        }
        public string CurrentNodeName
        {
            get { return _node == null ? "<已完成>" : _node.Name; }
        }

        /// <summary>
        /// Lists required actors first, then optional ones, each followed by a space, as in "A B C
        /// ". Returns an empty string if there is no current node or either list is null.
        /// </summary>
        public string ActorNames
        {
            get
            {
                string result = "";
                if (_node != null && _node.ActorsRequired !=null && _node.ActorsOptional !=null)
                {
                    foreach (Person p in _node.ActorsRequired)
                        result += p.Name + " ";
                    foreach (Person p in _node.ActorsOptional)
                        result += p.Name + " ";
                }
                return result;
            }
        }
        /// <summary>
        /// True when the current node has no log, which includes a completed work, or when every
        /// required actor has signed and every optional actor has read.
        /// </summary>
        public bool CurrentNodeIsAllSignedAndRead
        {
            get
            {
                WorkNodeLog log = CurrentWorkNodeLog;
                return log == null || (log.UnsignedActors.Count == 0 && log.UnreadActors.Count == 0);
            }
        }
        public WorkNodeLog CurrentWorkNodeLog
        {
            get
            {
                return CurrentNode == null ? null : GetWorkNodeLog(CurrentNode);
            }
        }
        #endregion

        #region 创建工作(Start)和下一步(Next)
        /// <summary>
        /// Creates the document if none is set and binds it to the form. Only when no Flow is set
        /// yet does it take the form's flow and start at its first node, throwing WorkFlowException
        /// if the flow has no nodes.
        /// </summary>
        public void Start(Person person)
        {
            if (_document == null) _document = new Models.Document();
            _document.Form = this._form;
            _document.Init();
            if (_flow == null)
            {
                _flow = _form.Flow;
                if (_flow.Nodes.Count < 1) throw new WorkFlowException("流程没有定义节点！");
                _node = _flow.Nodes[0];
            }
            // The document is saved before the Work, because the Work references it through
            // DocumentId.
            _document.Save();
            _modifieddate = DateTime.Now;			
            this.Save();
            WriteWorkLog(person, "启动", true);
            // Runs last, after this.Save has given the Work an Id that the new node logs
            // reference.
            InitWorkNodeLog();

        }

        /// <summary>
        /// 下一步
        /// </summary>
        public void Next(Person person)
        {
            // Does nothing on a completed work. Otherwise it closes the current node's log
            // (finished, time, actor), then moves one position forward in Flow.Nodes. Past the
            // last node it clears the node and marks the work complete. For example, with 3 nodes
            // at index 2, 2 + 1 < 3 is false, so the work completes.
            string nodename = null;
            if (!_iscompleted)
            {
                WorkNodeLog nodelog = GetWorkNodeLog(CurrentNode);
                nodelog.Finished = true;
                nodelog.FinishTime = DateTime.Now;
                nodelog.RealActor = person;
                nodelog.Save();		
                // IndexOf locates the current node by the list's equality on Node; the position
                // found decides the next step.
                int tempIndex = _flow.Nodes.IndexOf(_node);
                if (tempIndex + 1 < _flow.Nodes.Count)
                {
                    _node = _flow.Nodes[tempIndex + 1];
                    nodename = _node.Name;
                }
                else
                {
                    _node = null;
                    _iscompleted = true;
                    nodename = "结束";
                }
                _modifieddate = DateTime.Now;
                WriteWorkLog(person, nodename, true);
                this.Save();
                // The new current node's signed list is cleared and its unsigned list refilled
                // with the node's required actors, so they must each sign again.
                if (_node != null)
                {

                    WorkNodeLog log = GetWorkNodeLog(this._node);
                    log.SignedActors.Clear();
                    log.UnsignedActors.Clear();
                    foreach (Person p in this._node.ActorsRequired)
                    {
                        log.UnsignedActors.Add(p);
                    }
                    log.Save();

                }
            }
        }
        /// <summary>
        /// 回退一步
        /// </summary>
        public void Prev(Person person)
        {
            // Clears the signer lists of the node being left, then moves back one node. It throws
            // WorkFlowException at the first node or on a completed work.
            if (!_iscompleted)
            {
                WorkNodeLog nodelogOld = GetWorkNodeLog(CurrentNode);
                nodelogOld.SignedActors.Clear();
                nodelogOld.UnsignedActors.Clear();
                nodelogOld.Save();

                int tempIndex = _flow.Nodes.IndexOf(_node);
                if (tempIndex - 1 >= 0)
                {

                    _node = _flow.Nodes[tempIndex - 1];
                    _modifieddate = DateTime.Now;
                    this.Save();
                }
                else
                {
                    throw new WorkFlowException("已经是第一个步骤，不能回退。");
                }
            }
            else
            {
                throw new WorkFlowException("这个流程已经完成，不能回退。");
            }
            // Reached only after a successful move back, since both other branches throw. The log
            // entry is marked backward, and the reopened node's log is reset to unfinished with
            // its signer lists left as they were.
            WriteWorkLog(person, this._node.Name, false);
            WorkNodeLog nodelog = GetWorkNodeLog(_node);
            nodelog.Finished = false;
            nodelog.FinishTime = null;
            nodelog.RealActor = null;
            nodelog.Save();
        }
        /// <summary>
        /// 通知阅知人
        /// </summary>
        public void NotifyReaders(bool save)
        {
            // Clears the current node's read lists and marks every optional actor of that node as
            // unread. With save false the change is not persisted here.
            WorkNodeLog log = GetWorkNodeLog(this.CurrentNode);
            log.ReadActors.Clear();
            log.UnreadActors.Clear();
            foreach (Person p in this.CurrentNode.ActorsOptional)
            {
                log.UnreadActors.Add(p);
            }
            if(save)
            {
                log.Save();
            }
        }
        #endregion
        #region SignBy 签收
        public void SignBy(Person person)
        {
            // Only a person listed in UnsignedActors may sign. The person is moved to SignedActors
            // without duplicates, then ReadBy clears any pending read for them in all node logs.
            WorkNodeLog log = GetWorkNodeLog(this.CurrentNode);
            if (!log.UnsignedActors.Contains(person)) throw new Exception("没有签收权限！");
            log.UnsignedActors.Remove(person);
            if (!log.SignedActors.Contains(person))
            {
                log.SignedActors.Add(person);
            }
            log.Save();
            ReadBy(person);
        }
        #endregion
        #region NeedSignedBy 需要签收
        public bool NeedSignedBy(Person person)
        {
            // Returns false on a completed work and on the first node, so the first node never
            // asks for signing.
            if (this._node == null) return false;
            if (IsFirstNode) return false;
            WorkNodeLog log = GetWorkNodeLog(this.CurrentNode);
            return log.UnsignedActors.Contains(person);
        }
        #endregion
        #region NeedReadBy 需要阅知
        public bool NeedReadBy(Person person)
        {
            // Searches the logs of all nodes, not just the current one, so a read still pending
            // from an earlier step counts.
            foreach (WorkNodeLog log in WorkNodeLogs)
            {
                if (log.UnreadActors.Contains(person)) { 
                    return true; 
                }
            }
            return false;
        }
        #endregion
        #region 阅知
        public void ReadBy(Person person)
        {
            foreach (WorkNodeLog log in WorkNodeLogs)
            {
                if (log.UnreadActors.Contains(person))
                {
                    log.UnreadActors.Remove(person);
                    if (!log.ReadActors.Contains(person))
                    {
                        log.ReadActors.Add(person);
                    }
                    log.Save();
                }
            }
        }
        #endregion

        #region InActorsRequired
        public bool InActorsRequired(Person person)
        {
            // Matches by Id rather than by reference, so a Person loaded separately from the
            // node's actor list still matches.
            if (this._node != null && this._node.ActorsRequired !=null)
            {
                foreach (Person p in this._node.ActorsRequired)
                    if (p.Id == person.Id)
                        return true;
            }
            return false;
        }
        #endregion
        #region IsFirstNode
        private bool IsFirstNode
        {
            get
            {
                // Compares Ids; _node must be non-null, which NeedSignedBy checks before reading
                // this property.
                return _flow.Nodes.Count > 0 && _flow.Nodes[0].Id == this._node.Id;
            }
        }
        #endregion
        #region private
        private WorkNodeLog GetWorkNodeLog(Node node)
        {
            // Linear search by node Id that returns null when no log exists, as before Start has
            // run. Next, Prev, SignBy and NotifyReaders use the result directly, so they depend on
            // Start having created the logs.
            WorkNodeLog log = null;
            foreach (WorkNodeLog tempLog in WorkNodeLogs)
            {
                if (tempLog.Node.Id == node.Id)
                {
                    log = tempLog;
                    break;
                }
            }
            return log;
        }
        /// <summary>
        /// 写工作日志
        /// </summary>
        /// <param name="person"></param>
        /// <param name="nodeName"></param>
        /// <param name="isForward"></param>
        private void WriteWorkLog(Person person, string nodeName, Boolean isForward)
        {
            // Records the actor's name as plain text rather than as a reference; a null person
            // gives an empty name.
            WorkLog log = new WorkLog();
            log.Datetime = DateTime.Now;
            log.IsForword = isForward;
            log.NodeName = nodeName;
            log.Work = this;
            log.PersonName = person == null ? string.Empty : person.Name;
            log.Save();
        }
        /// <summary>
        /// 初始化工作节点日志
        /// </summary>
        private void InitWorkNodeLog()
        {
            // Creates and saves one log per node in RunOrder. Each log is also added to the
            // in-memory list so GetWorkNodeLog finds it without reloading; every call adds a full
            // new set.
            foreach (Node node in this.Flow.Nodes)
            {
                WorkNodeLog log = new WorkNodeLog();
                log.Work = this;
                log.Node = node;
                log.Save();

                _workNodeLogs.Add(log);
            }
        }
        #endregion
    }
    #endregion
}
