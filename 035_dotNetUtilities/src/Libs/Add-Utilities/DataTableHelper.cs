/*
 * Merges the rows of one DataTable into another by primary key: each source row either overwrites
 * the destination row with the same key values or is appended as a new row. Key columns are
 * matched by name, but row values are copied by column position, so both tables need the same
 * column order. The listed ADO.NET exceptions are rewrapped as InvalidOperationException with the
 * original as inner exception. Rows handled before a failure stay changed.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Add.Utilities;

namespace Add.Utilities
{
	public static class DataTableHelper
	{
		public static void ManualMerge(this DataTable destinationDataTable, DataTable sourceDataTable)
		{
			if (destinationDataTable == null)
				throw new ArgumentNullException("destinationDataTable");
			if (sourceDataTable == null)
				throw new ArgumentNullException("sourceDataTable");

			try
			{
				List<string> sourcePrimaryKeys = sourceDataTable.PrimaryKey.Select(x => x.ColumnName).ToList();
				List<string> destinationPrimaryKeys = destinationDataTable.PrimaryKey.Select(x => x.ColumnName).ToList();
				
				// Two tables with no primary key both give zero names, so they pass this check and
				// then fail on the empty intersection below.
				if (sourcePrimaryKeys.Count != destinationPrimaryKeys.Count)
					throw new InvalidOperationException("Error on manual merge : different primary keys");
				
				List<string> primaryKeys = destinationPrimaryKeys.Intersect(sourcePrimaryKeys).ToList();
				
				if (primaryKeys.Count == 0)
					throw new InvalidOperationException("Error on manual merge : different primary keys");

				foreach (DataRow sourceRow in sourceDataTable.Rows)
				{
					//Получаем значения ключей
					List<object> primaryKeysValues = primaryKeys.Select(columnName => sourceRow[columnName]).ToList();
					// Intersect keeps the destination's key order, which is the order Find expects
					// its values in. With both tables keyed on Id, a source row with Id 5 updates
					// the destination row with Id 5, or is added if there is none.
					DataRow destinationRow = destinationDataTable.Rows.Find(primaryKeysValues.ToArray());

					if (destinationRow == null)
					{
						destinationDataTable.Rows.Add(sourceRow.ItemArray);
					}
					else
					{
						destinationRow.ItemArray = sourceRow.ItemArray.ToArray();
					}
				}
			}
			catch (MissingPrimaryKeyException e)
			{
				throw new InvalidOperationException("Error on manual merge", e);
			}
			catch (IndexOutOfRangeException e)
			{
				throw new InvalidOperationException("Error on manual merge", e);
			}
			catch (ArgumentException e)
			{
				throw new InvalidOperationException("Error on manual merge", e);
			}
			catch (InvalidCastException e)
			{
				throw new InvalidOperationException("Error on manual merge", e);
			}
			catch (ConstraintException e)
			{
				throw new InvalidOperationException("Error on manual merge", e);
			}
			catch (ReadOnlyException e)
			{
				throw new InvalidOperationException("Error on manual merge", e);
			}
			catch (NoNullAllowedException e)
			{
				throw new InvalidOperationException("Error on manual merge", e);
			}
			catch (DeletedRowInaccessibleException e)
			{
				throw new InvalidOperationException("Error on manual merge", e);
			}
		}
	}
}
