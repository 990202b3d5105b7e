/*
 * Data holders for screen content: a canvas grid with its fields, a base dialog with a title, the
 * settings for a save dialog, and a value paired with its display description.
 */
using System.Collections.Generic;

namespace ELVAZO.NetworkClient.Model
{
	public class ScreenCanvas : ScreenElement
	{
		public int Rows { get; set; }
		public int Columns { get; set; }

		public bool Editable { get; set; }

		public string ErrorText { get; set; }

		public List<ScreenCanvasField> Fields { get; set; }

		public ScreenCanvas()
		{
			// Starts with an empty list so callers can add fields without checking for null.
			Fields = new List<ScreenCanvasField>();
		}
	}

	public abstract class ScreenDialog
	{
		public string Title { get; set; }

		protected ScreenDialog()
		{
		}
	}

	public class ScreenDialogSave : ScreenDialog
	{
		public string Filter { get; set; }
		public int FilterIndex { get; set; }
		public string Filename { get; set; }

		public string InitialDir { get; set; }
	}

	public class ScreenFieldValue
	{
		public string Value { get; set; }
		public string Description { get; set; }

		public ScreenFieldValue()
		{
		}

		public ScreenFieldValue(string value, string description)
		{
			this.Value = value;
			this.Description = description;
		}

		/// <summary>
		/// Anything that turns this object into text shows Description rather than Value; a null
		/// description yields null.
		/// </summary>
		public override string ToString()
		{
			return this.Description;
		}
	}
}
