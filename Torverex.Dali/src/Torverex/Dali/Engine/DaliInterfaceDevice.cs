using System;
using System.Collections.Generic;

namespace Torverex.Dali.Engine
{
	/// <summary>
	/// Schnittstellengerät mit einer festen Anzahl an Linien, denen jeweils eine Linien-Engine zugeordnet sein kann.
	/// </summary>
	public class DaliInterfaceDevice : IDaliInterfaceDevice, IDisposable
	{
		private readonly System.Guid id;
		private System.Guid interfaceId;
		/// <summary>
		/// Each slot holds the id of the engine serving that line; Guid.Empty marks a free line.
		/// </summary>
		private readonly List<System.Guid> lines = new List<System.Guid>();

		/// <summary>
		/// Erzeugt eine Instanz der Klasse <see cref="Torverex.Dali.Engine.DaliInterfaceDevice"/>.
		/// </summary>
		/// <param name="id">Kennung des Gerätes.</param>
		/// <param name="lineCount">Anzahl der Linien des Gerätes.</param>
		public DaliInterfaceDevice(System.Guid id, int lineCount)
		{
			this.id = id;
			for (int i = 0; i < lineCount; i++)
			{
				// Every line starts free, and the count is fixed here because no line is ever
				// added or removed. A lineCount of zero or less gives a device with no lines.
				this.lines.Add(System.Guid.Empty);
			}
		}

		/// <summary>
		/// Entfernt alle Linienzuordnungen.
		/// </summary>
		public void Dispose()
		{
			// After Dispose there are no lines left, so UpdateLine ignores every index and
			// IsLineEnginePresent returns false.
			this.lines.Clear();
		}

		/// <summary>
		/// Gibt die Kennung des Gerätes zurück.
		/// </summary>
		public System.Guid ID
		{
			get
			{
				return this.id;
			}
		}

		/// <summary>
		/// The explicit interface Id is separate from ID: it starts as Guid.Empty and only changes
		/// when a caller sets it.
		/// </summary>
		System.Guid IDaliInterfaceDevice.Id
		{
			get
			{
				return this.interfaceId;
			}
			set
			{
				this.interfaceId = value;
			}
		}

		/// <summary>
		/// Ordnet der Linie an <paramref name="index"/> die Linien-Engine <paramref name="id"/> zu.
		/// </summary>
		/// <param name="index">Index der Linie.</param>
		/// <param name="id">Kennung der Linien-Engine.</param>
		public void UpdateLine(int index, System.Guid id)
		{
			// An index outside the range is ignored without any error.
			if (index < 0 || index >= this.lines.Count)
			{
				return;
			}

			// One engine id may sit on several lines; nothing checks for duplicates.
			this.lines[index] = id;
		}

		/// <summary>
		/// Entfernt die Linien-Engine <paramref name="id"/> von allen Linien.
		/// </summary>
		/// <param name="id">Kennung der Linien-Engine.</param>
		public void ResetLineById(System.Guid id)
		{
			for (int i = 0; i < this.lines.Count; i++)
			{
				// Every matching line is freed, not only the first one. Passing Guid.Empty matches
				// lines that are already free and leaves them unchanged.
				if (this.lines[i].CompareTo(id) == 0)
				{
					this.lines[i] = System.Guid.Empty;
				}
			}
		}

		/// <summary>
		/// Prüft, ob die Linien-Engine <paramref name="id"/> einer Linie zugeordnet ist.
		/// </summary>
		/// <param name="id">Kennung der Linien-Engine.</param>
		/// <returns><c>true</c>, wenn eine Linie diese Engine verwendet.</returns>
		public bool IsLineEnginePresent(System.Guid id)
		{
			foreach (System.Guid line in this.lines)
			{
				// Passing Guid.Empty returns true whenever any line is still free.
				if (line.CompareTo(id) == 0)
				{
					return true;
				}
			}

			return false;
		}
	}
}
