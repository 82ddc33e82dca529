using System.Xml.Serialization;

namespace CVWebService
{
	[System.Serializable]
	[System.CodeDom.Compiler.GeneratedCode("xsd", "4.0.30319.17929")]
	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	[XmlRoot(Namespace = "", IsNullable = false)]
	public class response
	{
		private string subjectField;
		private string sentField;
		private string fromField;
		private string from_addressField;
		private string toField;
		private string to_addressField;
		private string ccField;
		private string cc_addressField;
		private string bccField;
		private string bcc_addressField;
		private string bodyField;
		private responseAttachmentsAttachment[] attachmentsField;

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string subject
		{
			get
			{
				return this.subjectField;
			}
			set
			{
				this.subjectField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string sent
		{
			get
			{
				return this.sentField;
			}
			set
			{
				this.sentField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string from
		{
			get
			{
				return this.fromField;
			}
			set
			{
				this.fromField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string from_address
		{
			get
			{
				return this.from_addressField;
			}
			set
			{
				this.from_addressField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string to
		{
			get
			{
				return this.toField;
			}
			set
			{
				this.toField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string to_address
		{
			get
			{
				return this.to_addressField;
			}
			set
			{
				this.to_addressField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string cc
		{
			get
			{
				return this.ccField;
			}
			set
			{
				this.ccField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string cc_address
		{
			get
			{
				return this.cc_addressField;
			}
			set
			{
				this.cc_addressField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string bcc
		{
			get
			{
				return this.bccField;
			}
			set
			{
				this.bccField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string bcc_address
		{
			get
			{
				return this.bcc_addressField;
			}
			set
			{
				this.bcc_addressField = value;
			}
		}

		[XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		public string body
		{
			get
			{
				return this.bodyField;
			}
			set
			{
				this.bodyField = value;
			}
		}

		[XmlArray(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
		[XmlArrayItem("attachment", typeof(responseAttachmentsAttachment), Form = System.Xml.Schema.XmlSchemaForm.Unqualified, IsNullable = false)]
		public responseAttachmentsAttachment[] attachments
		{
			get
			{
				return this.attachmentsField;
			}
			set
			{
				this.attachmentsField = value;
			}
		}
	}

	[System.Serializable]
	[System.Diagnostics.DebuggerStepThrough]
	[System.ComponentModel.DesignerCategory("code")]
	[XmlType(AnonymousType = true)]
	public class responseAttachmentsAttachment
	{
	}
}
