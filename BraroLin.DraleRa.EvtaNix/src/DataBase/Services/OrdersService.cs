/*
 * Static data-access helpers for orders, product orders and marking codes, backed by
 * CsmDatabaseContext over SQLite. Most methods open a fresh context, do their work, and report
 * through a bool or value plus an out string that holds "Success" or the caught exception's
 * message. Single-row updates load the entity, edit it and call SaveChanges. Bulk updates instead
 * copy ids into the shared tempcodes table and run one set-based SQL statement against it. Several
 * methods build on others: UpdateMarkingCode, SetMarkingCodeStatusAndReportId and SaveProductOrder
 * are each called from more than one place.
 */
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Dto;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SQLite;
using System.Linq;
using BraroLin.DraleRa.CrptConnector;
using BraroLin.DraleRa.CrptConnector.Suz.ApiObjects;
using BraroLin.DraleRa.EvtaNix.Model;
using BraroLin.DraleRa.EvtaNix.Util;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Filters;
using ProductCategory = BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities.ProductCategory;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Services
{
	public static class OrdersService
	{
		/// <summary>
		/// Builds transport codes in memory without touching the database: one Code per serial from
		/// StartSerial up to StartSerial + Count - 1. StartSerial 5 and Count 3 give serials 5, 6
		/// and 7, and a Count of 0 or less gives an empty list.
		/// </summary>
		public static List<Code> GetCodesByTransportCodesOrder(TransportCodesOrder tco)
		{
			List<Code> list = new List<Code>();
			try
			{
				for (int i = tco.StartSerial; i < tco.Count + tco.StartSerial; i++)
				{
					Code code = new Code();
					code.StatusId = 0;
					// The code gets a fresh GUID string as its id here, and another as its order
					// id below, so codes from one call don't share an OrderId.
					code.MarkingCodeId = Guid.NewGuid().ToString();
					// GS1.GenerateTransportMarkingCode builds the code text from the order and the
					// current serial.
					code.MarkingCode = GS1.GenerateTransportMarkingCode(tco, i);
					code.OrderId = Guid.NewGuid().ToString();
					code.Gtin = tco.Gtin;
					// Type 2 is what GetMarkingCodesByGtinDateAndStatus maps "TRANSPORT" to, and
					// what the typeId 3 branch of
					// GetMarkingCodesByProductAndMarkingTypeAndPackType selects.
					code.TypeId = 2;
					list.Add(code);
				}
				return list;
			}
			catch (Exception)
			{
				// If generation throws partway, the codes built so far are returned and the caller
				// gets no sign of the error.
				return list;
			}
		}

		/// <summary>
		/// Deletes every order of one category together with its product orders, and returns false
		/// with the message if either statement throws.
		/// </summary>
		public static bool ClearAllOrders(int categoryId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Product orders go first because their subquery finds order ids through the
				// orders table; deleting orders first would leave that subquery nothing to match.
				// ExecuteSqlCommand runs at once and bypasses change tracking, so the SaveChanges
				// calls here have no tracked edits to write.
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from productOrders where orderId in ( select orderId from orders where CategoryId = @p1)", new SQLiteParameter("p1", categoryId));
				csmDatabaseContext.SaveChanges();
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from Orders where CategoryId = @p1", new SQLiteParameter("p1", categoryId));
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Reads every row of ProductCategories by raw SQL. On error it returns null together with
		/// the exception message.
		/// </summary>
		public static List<ProductCategory> GetProductCategories(out string serviceError)
		{
			try
			{
				List<ProductCategory> result = new CsmDatabaseContext().Database.SqlQuery<ProductCategory>("SELECT * FROM ProductCategories").ToList();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Loads the first code whose MarkingCode equals the argument, sets its status, and puts
		/// reportId into the column chosen by reportTypeId: 1 print, 2 dropout, 3 aggregation. Any
		/// other reportTypeId changes only the status.
		/// </summary>
		public static bool SetMarkingCodeStatusAndReportId(string markingCode, int statusId, string reportId, int reportTypeId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext context = new CsmDatabaseContext();
				Code code = context.Codes.Where((Code cs) => cs.MarkingCode == markingCode).FirstOrDefault<Code>();
				// If no code matches, code is null and this line throws; the catch returns false
				// with the exception message and nothing is saved.
				code.StatusId = statusId;
				switch (reportTypeId)
				{
					case 1:
						code.PrintReportId = reportId;
						break;
					case 2:
						code.DropoutReportId = reportId;
						break;
					case 3:
						code.AggregationReportId = reportId;
						break;
				}
				context.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Applies the same rule as SetMarkingCodeStatusAndReportId to an array, but with one
		/// context and one SaveChanges at the end, so all edits are written together.
		/// </summary>
		public static bool SetMarkingCodeListStatusAndReportId(string[] markingCodes, int statusId, string reportId, int reportTypeId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext context = new CsmDatabaseContext();
				foreach (string currentCode in markingCodes)
				{
					// Null entries in the array are skipped.
					if (currentCode != null)
					{
						Code item = context.Codes.Where((Code cs) => cs.MarkingCode == currentCode).FirstOrDefault<Code>();
						// A marking code that isn't found throws here, before SaveChanges, so none
						// of the edits from earlier entries reach the database.
						item.StatusId = statusId;
						switch (reportTypeId)
						{
							case 1:
								item.PrintReportId = reportId;
								// Each continue moves the foreach on to the next marking code;
								// inside this switch it does the work of break.
								continue;
							case 2:
								item.DropoutReportId = reportId;
								continue;
							case 3:
								item.AggregationReportId = reportId;
								continue;
							default:
								continue;
						}
					}
				}
				context.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Set-based counterpart of SetMarkingCodeListStatusAndReportId: instead of loading each
		/// entity, it stages the strings in tempcodes and runs one UPDATE over codes.
		/// </summary>
		public static bool SetMarkingCodeListStatusAndReportIdNew(string[] markingCodes, int statusId, string reportId, int reportTypeId, out string serviceError)
		{
			string reportColumn = "";
			switch (reportTypeId)
			{
				case 1:
					reportColumn = "printReportId";
					break;
				case 2:
					reportColumn = "DropoutReportId";
					break;
				case 3:
					reportColumn = "AggregationReportId";
					break;
			}
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// tempcodes is shared by every staging method in this class, and each one clears
				// it first, so only this call's rows take part in the subquery.
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from tempcodes");
				string sqlCommand = "";
				List<TempCode> list = new List<TempCode>();
				for (int i = 0; i < markingCodes.Length; i++)
				{
					list.Add(new TempCode
					{
						MarkingCode = markingCodes[i]
					});
				}
				// An empty array stages nothing, so the update matches no rows and the call still
				// returns true.
				csmDatabaseContext.TempCodes.AddRange(list);
				csmDatabaseContext.SaveChanges();
				// The column name comes from reportTypeId. If reportTypeId is anything other than
				// 1 to 3, the column name stays empty and the SQL is malformed, so the call fails and
				// lands in the catch block.
				sqlCommand = "update codes set statusId=" + statusId.ToString() + ", " + reportColumn + "=@p1 where markingCodeId in (select markingCode from tempcodes)";
				// The status goes into the SQL text as an integer, while reportId is passed as
				// parameter p1. Rows are matched by markingCodeId against the staged values.
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand, new SQLiteParameter("p1", reportId));
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Updates the group code itself and then each direct child, one context per code. A failed
		/// update does not stop the others; the method then returns false with the last error.
		/// </summary>
		public static bool SetGroupMarkingCodeStatusAndReportId(string markingCodeId, int statusId, string reportId, int reportTypeId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// The children are read by ParentMarkingCodeId before anything changes. Only codes
				// that point straight at this id are included.
				IEnumerable<Code> childCodes = csmDatabaseContext.Codes.Where((Code cs) => cs.ParentMarkingCodeId == markingCodeId).ToList<Code>();
				// The group's own MarkingCode is needed because SetMarkingCodeStatusAndReportId
				// looks codes up by marking code, not by id. If no code has this id,
				// FirstOrDefault gives null, the property read throws, and the catch returns
				// false.
				string markingCode = csmDatabaseContext.Codes.Where((Code cs) => cs.MarkingCodeId == markingCodeId).FirstOrDefault<Code>().MarkingCode;
				string error;
				// Each call opens its own context and saves at once, so when a child update fails,
				// the group and the children before it are already written.
				bool result = SetMarkingCodeStatusAndReportId(markingCode, statusId, reportId, reportTypeId, out error);
				foreach (Code code in childCodes)
				{
					string childError;
					if (!SetMarkingCodeStatusAndReportId(code.MarkingCode, statusId, reportId, reportTypeId, out childError))
					{
						result = false;
						error = childError;
					}
				}
				// If the group update failed but every child succeeded, error still holds the
				// group's message, so the caller gets that one.
				serviceError = result ? "Success" : error;
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Selects codes by PrintReportId when reportTypeId is 1 and by PutReportId for any other
		/// value. Each selected MarkingCode is replaced with GS1.Parse2String of itself, and all
		/// changes are saved together in one SaveChanges.
		/// </summary>
		public static bool TruncateMarkingCodesByReportId(string reportId, int reportTypeId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				List<Code> list;
				if (reportTypeId == 1)
				{
					list = csmDatabaseContext.Codes.Where((Code cs) => cs.PrintReportId == reportId).ToList<Code>();
				}
				else
				{
					list = csmDatabaseContext.Codes.Where((Code cs) => cs.PutReportId == reportId).ToList<Code>();
				}
				foreach (Code code in list)
				{
					code.MarkingCode = GS1.Parse2String(code.MarkingCode);
				}
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Sets status and PutReportId on the first code with this marking code. A missing code
		/// throws, so the method returns false and saves nothing.
		/// </summary>
		public static bool SetMarkingCodeStatusAndPutReportId(string markingCode, int statusId, string putReportId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				Code code = csmDatabaseContext.Codes.Where((Code cs) => cs.MarkingCode == markingCode).FirstOrDefault<Code>();
				code.StatusId = statusId;
				code.PutReportId = putReportId;
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Loads each code by marking code, sets status and PutReportId, and saves after every 1000
		/// edits so the pending set stays bounded. With 2,500 codes it saves after the 1,000th and
		/// 2,000th code, and the remaining 500 at the final SaveChanges.
		/// </summary>
		public static bool SetMarkingCodeListStatusAndPutReportId(List<Code> markingCodes, int statusId, string putReportId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				int unsavedCount = 0;
				foreach (Code currentCode in markingCodes)
				{
					// A missing code throws here. Batches saved earlier stay in the database,
					// while the edits of the current partial batch are lost.
					Code code = csmDatabaseContext.Codes.Where((Code cs) => cs.MarkingCode == currentCode.MarkingCode).FirstOrDefault<Code>();
					code.StatusId = statusId;
					code.PutReportId = putReportId;
					unsavedCount++;
					if (unsavedCount == 1000)
					{
						unsavedCount = 0;
						csmDatabaseContext.SaveChanges();
					}
				}
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Staging version for put reports: the MarkingCodeId of each given code goes into
		/// tempcodes, then one UPDATE sets status and putReportId on the matching rows.
		/// </summary>
		public static bool SetMarkingCodeListStatusAndPutReportIdNew(List<Code> markingCodes, int statusId, string putReportId, out string serviceError)
		{
			bool result = true;
			List<TempCode> list = new List<TempCode>();
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from tempcodes");
				foreach (Code code in markingCodes)
				{
					list.Add(new TempCode
					{
						MarkingCode = code.MarkingCodeId
					});
				}
				csmDatabaseContext.TempCodes.AddRange(list);
				csmDatabaseContext.SaveChanges();
				// string.Format inlines statusId as an integer; putReportId is passed separately
				// as p1.
				string sqlCommand = string.Format("update codes set statusId={0}, putReportId=@p1 where markingCodeId in ( select markingCode from tempcodes )", statusId);
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand, new SQLiteParameter("p1", putReportId));
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Uses the same staging as SetMarkingCodeListStatusAndPutReportIdNew, but for the
		/// aggregation report.
		/// </summary>
		public static bool SetMarkingCodeListStatusAndAggregationReportIdNew(List<Code> markingCodes, int statusId, string aggregationReportId, out string serviceError)
		{
			bool result = true;
			List<TempCode> list = new List<TempCode>();
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from tempcodes");
				foreach (Code code in markingCodes)
				{
					list.Add(new TempCode
					{
						MarkingCode = code.MarkingCodeId
					});
				}
				csmDatabaseContext.TempCodes.AddRange(list);
				csmDatabaseContext.SaveChanges();
				// The first update reaches the staged codes themselves.
				string sqlCommand = string.Format("update codes set statusId={0}, aggregationReportId=@p1 where markingCodeId in ( select markingCode from tempcodes )", statusId);
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand, new SQLiteParameter("p1", aggregationReportId));
				csmDatabaseContext.SaveChanges();
				// The second update reaches their direct children through parentMarkingCodeId. A
				// staged group code and every code inside it therefore end with the same status
				// and aggregation report id. Grandchildren are not touched.
				sqlCommand = string.Format("update codes set statusId={0}, aggregationReportId=@p1 where parentMarkingCodeId in ( select markingCode from tempcodes )", statusId);
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand, new SQLiteParameter("p1", aggregationReportId));
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Matches a code whose MarkingCode equals the input or equals the 18 characters after its
		/// first two. If none matches, it returns false with "Failed" and changes nothing.
		/// </summary>
		public static bool SetMarkingCodeStatus(string markingCode, int statusId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				Code code = (from cs in csmDatabaseContext.Codes
					where cs.MarkingCode == markingCode || cs.MarkingCode == markingCode.Substring(2).Substring(0, 18)
					select cs).FirstOrDefault<Code>();
				if (code != null)
				{
					code.StatusId = statusId;
					csmDatabaseContext.SaveChanges();
					serviceError = "Success";
					return true;
				}
				serviceError = "Failed";
				return false;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Looks a code up by any of three forms of the input: as given, as GS1.Parse2String
		/// returns it, and the 18 characters that follow the first two.
		/// </summary>
		public static Code GetMarkingCodeByMk(string markingCode, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				string truncateMarkingCode = GS1.Parse2String(markingCode);
				// This runs before the query, so an input shorter than 20 characters makes
				// Substring throw, and the catch returns null with the message. For a 20-character
				// input it keeps characters 3 to 20.
				string trancateSSCCCode = markingCode.Substring(2).Substring(0, 18);
				Code result = csmDatabaseContext.Codes.Where((Code cs) => cs.MarkingCode == markingCode || cs.MarkingCode == truncateMarkingCode || cs.MarkingCode == trancateSSCCCode).FirstOrDefault<Code>();
				serviceError = "Success";
				// A code that isn't found also gives null, but with "Success"; only serviceError
				// tells the two null cases apart.
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Resets every stored code to status 0 and cuts its marking code at the first "3103". Each
		/// code is saved before the next one is handled, so an exception midway leaves the earlier
		/// codes already reset.
		/// </summary>
		public static bool ClearKM(out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				foreach (Code code in csmDatabaseContext.Codes.ToList<Code>())
				{
					code.StatusId = 0;
					// Only a match after the first character cuts: "AB3103CD" becomes "AB". A code
					// that starts with "3103", or doesn't contain it, is kept whole.
					int weightIndex = code.MarkingCode.IndexOf("3103");
					if (weightIndex > 0)
					{
						code.MarkingCode = code.MarkingCode.Substring(0, weightIndex);
					}
					// UpdateMarkingCode writes the change through its own context, and its result
					// is discarded. The SaveChanges that follows then writes the same tracked
					// edits from this context.
					UpdateMarkingCode(code, out _);
					csmDatabaseContext.SaveChanges();
				}
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Returns the input codes whose GS1.Parse2String form matches that of some stored code.
		/// Every stored code is loaded into memory and each input code scans the whole list, so the
		/// work grows as input size times table size. There is no try/catch here, so exceptions
		/// reach the caller.
		/// </summary>
		public static List<Code> CheckMarkingCodes(List<Code> codeList)
		{
			CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
			List<Code> dbCodes = csmDatabaseContext.Codes.ToList<Code>();
			return codeList.FindAll((Code w) => dbCodes.Find((Code x) => GS1.Parse2String(w.MarkingCode) == GS1.Parse2String(x.MarkingCode)) != null);
		}

		/// <summary>
		/// Works like CheckMarkingCodes, but compares raw MarkingCode strings exactly, without
		/// Parse2String.
		/// </summary>
		public static List<Code> CheckSSCCCodes(List<Code> codeList)
		{
			CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
			List<Code> dbCodes = csmDatabaseContext.Codes.ToList<Code>();
			return codeList.FindAll((Code w) => dbCodes.Find((Code x) => w.MarkingCode == x.MarkingCode) != null);
		}

		/// <summary>
		/// Loads the code by MarkingCodeId and copies fields from the argument onto it. A null
		/// reference field on the input leaves the stored value alone. A missing id throws, so the
		/// method returns false.
		/// </summary>
		public static bool UpdateMarkingCode(Code markingCode, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				Code code = csmDatabaseContext.Codes.Where((Code x) => x.MarkingCodeId == markingCode.MarkingCodeId).FirstOrDefault<Code>();
				code.StatusId = markingCode.StatusId;
				if (markingCode.MarkingCode != null)
				{
					code.MarkingCode = markingCode.MarkingCode;
				}
				// ShiftNumber is copied only when CodeNumberInShift has a value, whatever
				// ShiftNumber itself holds.
				if (markingCode.CodeNumberInShift.HasValue)
				{
					code.ShiftNumber = markingCode.ShiftNumber;
				}
				if (markingCode.Gtin != null)
				{
					code.Gtin = markingCode.Gtin;
				}
				if (markingCode.ParentMarkingCodeId != null)
				{
					code.ParentMarkingCodeId = markingCode.ParentMarkingCodeId;
				}
				if (markingCode.PrintedTimestamp != null)
				{
					code.PrintedTimestamp = markingCode.PrintedTimestamp;
				}
				if (markingCode.UpdId != null)
				{
					code.UpdId = markingCode.UpdId;
				}
				// CodeNumberInShift and Weight are copied whether or not they are set, so a null
				// on the input clears the stored value.
				code.CodeNumberInShift = markingCode.CodeNumberInShift;
				code.Weight = markingCode.Weight;
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Unlinks the direct children of parentCode by setting their ParentMarkingCodeId to null;
		/// the parent row itself is unchanged. If there are no children, nothing is written and the
		/// method returns true.
		/// </summary>
		public static bool ClearMkParentIdByParentId(Code parentCode, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				List<Code> list = (from x in csmDatabaseContext.Codes
					where x.ParentMarkingCodeId == parentCode.MarkingCodeId
					select x).ToList<Code>();
				foreach (Code code in list)
				{
					code.ParentMarkingCodeId = null;
				}
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Rebuilds the membership of one group: it first unlinks every code that points at
		/// parentMarkingCodeId, then links the given codes to it.
		/// </summary>
		public static bool SaveAggregation(List<Code> markingCodes, string parentMarkingCodeId, out string errorMessage)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Unlinking comes before linking, so a code left out of the list loses its link
				// while the listed codes are linked again by the last update. In the other order,
				// the new members would be unlinked too. An empty list leaves the group with no
				// children.
				csmDatabaseContext.Database.ExecuteSqlCommand("update codes set parentMarkingCodeId=null where parentMarkingCodeId=@p1", new SQLiteParameter("p1", parentMarkingCodeId));
				csmDatabaseContext.SaveChanges();
				List<TempCode> list = new List<TempCode>();
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from tempcodes");
				csmDatabaseContext.SaveChanges();
				foreach (Code code in markingCodes)
				{
					list.Add(new TempCode
					{
						MarkingCode = code.MarkingCodeId
					});
				}
				csmDatabaseContext.TempCodes.AddRange(list);
				csmDatabaseContext.SaveChanges();
				// Rows are matched by the staged MarkingCodeId values.
				csmDatabaseContext.Database.ExecuteSqlCommand("update codes set parentMarkingCodeId=@p1 where markingCodeId in ( select markingCode from tempcodes )", new SQLiteParameter("p1", parentMarkingCodeId));
				csmDatabaseContext.SaveChanges();
				errorMessage = "Success";
				return true;
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Marks codes as printed: status 1, a local-time stamp in the form "yyyy-MM-dd HH:mm "
		/// with a trailing space, the shift number, and a position within the shift.
		/// </summary>
		public static bool UpdatePrintedMarkingCodes(List<Code> markingCodes, string shiftNumber, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Numbering restarts at 1 on each call and follows list order, so the third code
				// gets 3 whatever earlier calls numbered.
				int numberInShift = 1;
				foreach (Code inCode in markingCodes)
				{
					Code code = csmDatabaseContext.Codes.Where((Code x) => x.MarkingCodeId == inCode.MarkingCodeId).FirstOrDefault<Code>();
					code.StatusId = 1;
					code.PrintedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm ");
					code.ShiftNumber = shiftNumber;
					code.CodeNumberInShift = numberInShift;
					numberInShift++;
				}
				// One SaveChanges covers all the codes. A missing code throws inside the loop, so
				// in that case nothing is saved.
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Loads each code by id and sets its status, then saves all of them together. A missing
		/// code throws before the save, so nothing is written.
		/// </summary>
		public static bool UpdateMarkingCodesStatuses(List<Code> markingCodes, int statusId, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				foreach (Code inCode in markingCodes)
				{
					csmDatabaseContext.Codes.Where((Code x) => x.MarkingCodeId == inCode.MarkingCodeId).FirstOrDefault<Code>().StatusId = statusId;
				}
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Staging version of UpdateMarkingCodesStatuses that runs one UPDATE instead of loading
		/// each row.
		/// </summary>
		public static bool UpdateMarkingCodesStatusesNew(List<Code> markingCodes, int statusId, out string serviceError)
		{
			bool result = true;
			try
			{
				List<TempCode> list = new List<TempCode>();
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from tempcodes");
				csmDatabaseContext.SaveChanges();
				foreach (Code code in markingCodes)
				{
					list.Add(new TempCode
					{
						MarkingCode = code.MarkingCodeId
					});
				}
				csmDatabaseContext.TempCodes.AddRange(list);
				csmDatabaseContext.SaveChanges();
				// The status is inlined into the SQL as an integer.
				csmDatabaseContext.Database.ExecuteSqlCommand("update codes set statusId=" + statusId.ToString() + " where markingCodeId in ( select markingCode from tempcodes )");
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Deletes the codes whose ids are staged. Rows that name a deleted code as their parent
		/// are not changed here.
		/// </summary>
		public static bool DropCodes(List<Code> markingCodes, out string serviceError)
		{
			bool result = true;
			try
			{
				List<TempCode> list = new List<TempCode>();
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from tempcodes");
				csmDatabaseContext.SaveChanges();
				foreach (Code code in markingCodes)
				{
					list.Add(new TempCode
					{
						MarkingCode = code.MarkingCodeId
					});
				}
				csmDatabaseContext.TempCodes.AddRange(list);
				csmDatabaseContext.SaveChanges();
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from codes where markingCodeId in ( select markingCode from tempcodes )");
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Calls UpdateMarkingCode for each code. Each call saves in its own context, so one
		/// failure neither undoes nor stops the others, and the method returns false with the last
		/// failure's message.
		/// </summary>
		public static bool UpdateMarkingCodes(List<Code> markingCodes, out string serviceError)
		{
			bool result = true;
			try
			{
				string failure = null;
				foreach (Code markingCode in markingCodes)
				{
					string error;
					if (!UpdateMarkingCode(markingCode, out error))
					{
						result = false;
						failure = error;
					}
				}
				serviceError = result ? "Success" : failure;
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Returns the direct children of parentId, or an empty list when there are none.
		/// </summary>
		internal static IEnumerable<Code> GetMarkingCodesByParentId(string parentId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				List<Code> result = (from mk in csmDatabaseContext.Codes
					where mk.ParentMarkingCodeId == parentId
					select mk).ToList<Code>();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// documentTypeId chooses the column: 0 OrderId, 1 PrintReportId, 2 AggregationReportId, 3
		/// DropoutReportId, 4 PutReportId, 5 UpdId. This numbering differs from reportTypeId in
		/// SetMarkingCodeStatusAndReportId, where 2 means dropout and 3 means aggregation.
		/// </summary>
		internal static IEnumerable<Code> GetMarkingCodesByReportAndReportType(string documentId, int documentTypeId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				switch (documentTypeId)
				{
				case 0:
				{
					List<Code> result = (from mk in csmDatabaseContext.Codes
						where mk.OrderId == documentId
						select mk).ToList<Code>();
					serviceError = "Success";
					return result;
				}
				case 1:
				{
					List<Code> result = (from mk in csmDatabaseContext.Codes
						where mk.PrintReportId == documentId
						select mk).ToList<Code>();
					serviceError = "Success";
					return result;
				}
				case 2:
				{
					List<Code> result = (from mk in csmDatabaseContext.Codes
						where mk.AggregationReportId == documentId
						select mk).ToList<Code>();
					serviceError = "Success";
					return result;
				}
				case 3:
				{
					List<Code> result = (from mk in csmDatabaseContext.Codes
						where mk.DropoutReportId == documentId
						select mk).ToList<Code>();
					serviceError = "Success";
					return result;
				}
				case 4:
				{
					List<Code> result = (from mk in csmDatabaseContext.Codes
						where mk.PutReportId == documentId
						select mk).ToList<Code>();
					serviceError = "Success";
					return result;
				}
				case 5:
				{
					List<Code> result = (from mk in csmDatabaseContext.Codes
						where mk.UpdId == documentId
						select mk).ToList<Code>();
					serviceError = "Success";
					return result;
				}
				default:
				{
					// An unknown type returns an empty list rather than null, with "No codes".
					serviceError = "No codes";
					List<Code> result = new List<Code>();
					return result;
				}
				}
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Imports codes through the codestmp staging table. The table is cleared, every input code
		/// is copied into it with all its columns, and one SaveChanges writes them all before the
		/// SQL steps below merge them into codes.
		/// </summary>
		internal static bool SaveCodesToTmp(List<Code> codes, out string errorMessage)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Database.ExecuteSqlCommand("delete from codestmp");
				foreach (Code code in codes)
				{
					csmDatabaseContext.Codestmp.Add(new CodeTmp
					{
						MarkingCodeId = code.MarkingCodeId,
						MarkingCode = code.MarkingCode,
						Gtin = code.Gtin,
						DropoutReportId = code.DropoutReportId,
						PutReportId = code.PutReportId,
						StatusId = code.StatusId,
						TypeId = code.TypeId,
						AggregationReportId = code.AggregationReportId,
						OrderId = code.OrderId,
						ParentMarkingCodeId = code.ParentMarkingCodeId,
						PrintReportId = code.PrintReportId,
						UpdId = code.UpdId,
						ShiftNumber = code.ShiftNumber,
						CodeNumberInShift = code.CodeNumberInShift,
						PrintedTimestamp = code.PrintedTimestamp
					});
				}
				csmDatabaseContext.SaveChanges();
				// Existing rows with status below 3 are replaced by their imported rows. Rows in
				// the import whose local code already has status above 2 are dropped. As a result,
				// codes that have moved past status 2 locally are never overwritten by the import.
				csmDatabaseContext.Database.ExecuteSqlCommand(" delete from codes where codes.markingcodeid in (select MarkingCodeId from codestmp) and codes.statusId<3");
				csmDatabaseContext.Database.ExecuteSqlCommand(" delete from codestmp where codestmp.markingcodeid in (select MarkingCodeId from codes where statusId > 2 ) ");
				// Only staged rows whose gtin appears in products are inserted. The column list is
				// given in the same order on both sides of the insert.
				csmDatabaseContext.Database.ExecuteSqlCommand("insert into codes ( MarkingCodeId , MarkingCode , OrderId , Gtin , PrintReportId , DropoutReportId , AggregationReportId , PutReportId , ParentMarkingCodeId , ShiftNumber , CodeNumberInShift , StatusId , TypeId , PrintedTimestamp , UpdId)  select MarkingCodeId , MarkingCode , OrderId , Gtin , PrintReportId , DropoutReportId , AggregationReportId , PutReportId , ParentMarkingCodeId , ShiftNumber , CodeNumberInShift , StatusId , TypeId ,PrintedTimestamp , UpdId from codestmp where gtin in (select gtin from products)");
				errorMessage = "Импортируемые коды марикровки успешно загружены во временную таблицу , статусы обновлены";
				return true;
			}
			catch (Exception)
			{
				// The exception is dropped; the caller gets only a fixed message.
				errorMessage = "Ошибка импорта кодов марикровки во временную таблицу";
				return false;
			}
		}

		/// <summary>
		/// Moves passedItems from available to passed on the product order matched by OrderId and
		/// Gtin. For example, TotalPassed 10, AvailabeCodes 90 and passedItems 5 become 15 and 85.
		/// A missing product order throws, so the method returns false.
		/// </summary>
		public static bool UpdateProductOrder(string productOrderId, string gtin, int passedItems, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				ProductOrder productOrder = csmDatabaseContext.ProductOrders.Where((ProductOrder po) => po.OrderId == productOrderId && po.Gtin == gtin).FirstOrDefault<ProductOrder>();
				productOrder.TotalPassed += passedItems;
				productOrder.AvailabeCodes -= passedItems;
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Sets CLOSED on the order and on every product order of it, in two statements run one
		/// after another. On error the caller gets false and the fixed text "Failed".
		/// </summary>
		public static bool CloseOrder(string orderId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Database.ExecuteSqlCommand("update orders set orderStatus='CLOSED' WHERE orderid =@p1", new SQLiteParameter("p1", orderId));
				csmDatabaseContext.SaveChanges();
				csmDatabaseContext.Database.ExecuteSqlCommand("update productOrders set productOrderStatus='CLOSED' WHERE orderid =@p1", new SQLiteParameter("p1", orderId));
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				serviceError = "Failed";
				return false;
			}
		}

		/// <summary>
		/// Closes one product order, then closes its order only if every product order of that
		/// order now has status CLOSED.
		/// </summary>
		public static bool CloseProductOrder(string orderId, string gtin, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Database.ExecuteSqlCommand("update productOrders set productOrderStatus='CLOSED' WHERE orderid =@p1 and gtin=@p2", new SQLiteParameter("p1", orderId), new SQLiteParameter("p2", gtin));
				csmDatabaseContext.SaveChanges();
				// min equal to max means all statuses are the same, and min = 'CLOSED' makes that
				// shared value CLOSED. CLOSED and ACTIVE give min ACTIVE and max CLOSED, so the
				// order stays open. An order with no product orders gets a null status from the
				// left join, so HAVING fails and it isn't closed.
				csmDatabaseContext.Database.ExecuteSqlCommand("update orders set orderstatus='CLOSED' where OrderId in (select o.orderId from orders o left join ProductOrders po on o.orderId = po.orderid where o.orderid = @p1 group by o.orderId having min(productOrderStatus) = max(productOrderStatus) and min(ProductOrderStatus)='CLOSED')", new SQLiteParameter("p1", orderId));
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				serviceError = "Failed";
				return false;
			}
		}

		public static bool UpdateOrderStatuses(out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Works across all orders: any order with at least one ACTIVE product order
				// becomes READY.
				csmDatabaseContext.Database.ExecuteSqlCommand("update orders set orderStatus='READY' WHERE orderid in (select orderId from productOrders where productOrderStatus='ACTIVE')");
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				serviceError = "Failed";
				return false;
			}
		}

		/// <summary>
		/// Closes each READY order whose product orders are all CLOSED, by comparing the count of
		/// closed ones with the total. An order with no product orders gives 0 == 0 and is closed
		/// as well, unlike the SQL in CloseProductOrder. Exceptions are swallowed and nothing is
		/// returned.
		/// </summary>
		public static void CheckOrdersStatus()
		{
			try
			{
				CsmDatabaseContext context = new CsmDatabaseContext();
				foreach (Order item in (from o in context.Orders
					where o.OrderStatus == "READY"
					select o).ToList<Order>())
				{
					if ((from po in context.ProductOrders
						where po.ProductOrderStatus == "CLOSED" && po.OrderId == item.OrderId
						select po).Count() == context.ProductOrders.Where((ProductOrder po) => po.OrderId == item.OrderId).Count())
					{
						item.OrderStatus = "CLOSED";
						context.Orders.Attach(item);
						// Only OrderStatus is flagged as modified, so SaveChanges writes that
						// single column.
						context.Entry(item).Property((Order o) => o.OrderStatus).IsModified = true;
					}
				}
				// One SaveChanges at the end writes every order closed in the loop.
				context.SaveChanges();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Overwrites the counts and the status of the product order with the buffer's values,
		/// matching on orderId and the buffer's Gtin. A missing row throws, so the method returns
		/// false.
		/// </summary>
		public static bool UpdateProductOrderByBufferInfo(BufferInfo bufferInfo, string orderId, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				ProductOrder productOrder = csmDatabaseContext.ProductOrders.Where((ProductOrder po) => po.OrderId == orderId && po.Gtin == bufferInfo.Gtin).FirstOrDefault<ProductOrder>();
				productOrder.TotalPassed = bufferInfo.TotalPassed;
				productOrder.AvailabeCodes = bufferInfo.AvailableCodes;
				productOrder.TotalCodes = bufferInfo.TotalCodes;
				productOrder.ProductOrderStatus = bufferInfo.BufferStatus;
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Inserts all codes as new rows in one save; a key that already exists fails the whole
		/// batch.
		/// </summary>
		public static bool SaveMarkingCodes(List<Code> markingCodes, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Codes.AddRange(markingCodes);
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		public static bool SaveTransportMarkingCodes(List<Code> markingCodes, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				foreach (Code code in markingCodes)
				{
					// Every "#" becomes the GS control character U+001D. The caller's Code objects
					// are changed in place before they are added.
					code.MarkingCode = code.MarkingCode.Replace("#", "\u001d");
					csmDatabaseContext.Codes.Add(code);
				}
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Creates one product order per buffer entry with status CREATED, saving them one at a
		/// time. A failure partway therefore leaves the earlier entries saved. An empty array adds
		/// nothing and returns true.
		/// </summary>
		public static bool SaveProductOrder(BufferInfo[] buffer, string orderId, out string serviceError)
		{
			bool result = true;
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				foreach (BufferInfo bufferInfo in buffer)
				{
					ProductOrder productOrder = new ProductOrder();
					productOrder.OrderId = orderId;
					productOrder.Gtin = bufferInfo.Gtin;
					productOrder.AvailabeCodes = bufferInfo.AvailableCodes;
					productOrder.TotalCodes = bufferInfo.TotalCodes;
					productOrder.TotalPassed = bufferInfo.TotalPassed;
					productOrder.ProductOrderStatus = "CREATED";
					csmDatabaseContext.ProductOrders.Add(productOrder);
					csmDatabaseContext.SaveChanges();
				}
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		public static bool SaveOrder(OrderSummaryInfo orderInfo, int categoryId, out string serviceError)
		{
			try
			{
				Order order = new Order();
				DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
				// CreatedTimestamp is taken as milliseconds since the Unix epoch in UTC, converted
				// to local time, and stored as "yyyy-MM-dd HH:mm " with a trailing space. For
				// example, 60,000 gives one minute past the epoch before the local offset is
				// applied.
				DateTime localCreated = epoch.AddMilliseconds(orderInfo.CreatedTimestamp).ToLocalTime();
				order.CreatedTimestamp = localCreated.ToString("yyyy-MM-dd HH:mm ");
				order.OrderId = orderInfo.OrderId;
				order.OrderStatus = orderInfo.OrderStatus;
				order.CategoryId = categoryId;
				// The order is saved in its own context before the product orders, so if
				// SaveProductOrder fails the order row stays in the database.
				new CsmDatabaseContext
				{
					Orders = { order }
				}.SaveChanges();
				string productOrderError;
				if (!SaveProductOrder(orderInfo.Buffers, orderInfo.OrderId, out productOrderError))
				{
					serviceError = productOrderError;
					return false;
				}
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Works like SaveOrder, but the creation time is the current local time rather than
		/// orderInfo.CreatedTimestamp.
		/// </summary>
		public static bool SaveNewOrder(OrderSummaryInfo orderInfo, int categoryId, out string serviceError)
		{
			try
			{
				Order order = new Order();
				order.CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm ");
				order.OrderId = orderInfo.OrderId;
				order.OrderStatus = orderInfo.OrderStatus;
				order.CategoryId = categoryId;
				new CsmDatabaseContext
				{
					Orders = { order }
				}.SaveChanges();
				string productOrderError;
				if (!SaveProductOrder(orderInfo.Buffers, orderInfo.OrderId, out productOrderError))
				{
					serviceError = productOrderError;
					return false;
				}
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Works like the other SaveNewOrder overload and also stores PaymentMethodType.
		/// </summary>
		public static bool SaveNewOrder(OrderSummaryInfo orderInfo, int categoryId, int paymentMethodType, out string serviceError)
		{
			try
			{
				Order order = new Order();
				order.CreatedTimestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm ");
				order.OrderId = orderInfo.OrderId;
				order.OrderStatus = orderInfo.OrderStatus;
				order.CategoryId = categoryId;
				order.PaymentMethodType = paymentMethodType;
				new CsmDatabaseContext
				{
					Orders = { order }
				}.SaveChanges();
				string productOrderError;
				if (!SaveProductOrder(orderInfo.Buffers, orderInfo.OrderId, out productOrderError))
				{
					serviceError = productOrderError;
					return false;
				}
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		public static List<OrderSummaryInfo> GetActiveOrders(out string errorMessage)
		{
			List<OrderSummaryInfo> list = new List<OrderSummaryInfo>();
			errorMessage = "SUCCESS";
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				csmDatabaseContext.Orders.ToList<Order>();
				return list;
			}
			catch
			{
				errorMessage = "FAILED";
				return null;
			}
		}
		/// <summary>
		/// Returns the product orders whose OrderId equals orderId, or null with the message on
		/// error.
		/// </summary>
		internal static IEnumerable<ProductOrder> GetProductOrdersByOrder(int productCategoryId, string orderId, out string serviceError)
		{ try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				List<ProductOrder> result = (from po in csmDatabaseContext.ProductOrders
											 where po.OrderId == orderId
											 select po).ToList<ProductOrder>();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}
		/// <summary>
		/// typeId 0 returns codes of the product's gtin with status below 3 and any type except 1.
		/// Any other typeId returns codes of that type with status below 3 for every gtin.
		/// </summary>
		internal static IEnumerable<Code> GetMarkingCodesByProduct(Product product, int typeId, out string serviceError)
		{ try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				if (typeId == 0)
				{
					List<Code> productCodes = (from mk in csmDatabaseContext.Codes
										  where mk.Gtin == product.Gtin && mk.StatusId < 3 && mk.TypeId != 1
										  select mk).ToList<Code>();
					serviceError = "Success";
					return productCodes;
				}
				List<Code> result = (from mk in csmDatabaseContext.Codes
									 where mk.StatusId < 3 && mk.TypeId == typeId
									 select mk).ToList<Code>();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Routes on typeId: 0 gives type 0 codes of the gtin, 1 gives type 1 codes of any gtin,
		/// and 3 gives type 2 codes of the gtin. Any other value is decided by packType. Every
		/// branch keeps only codes with status below 3.
		/// </summary>
		internal static IEnumerable<Code> GetMarkingCodesByProductAndMarkingTypeAndPackType(Product product, int typeId, MarkingParameterDto packType, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				if (typeId == 0)
				{
					List<Code> productCodes = (from mk in csmDatabaseContext.Codes
										 where mk.Gtin == product.Gtin && mk.StatusId < 3 && mk.TypeId == 0
										 select mk).ToList<Code>();
					serviceError = "Success";
					return productCodes;
				}
				if (typeId == 1)
				{
					List<Code> typeCodes = (from mk in csmDatabaseContext.Codes
										  where mk.StatusId < 3 && mk.TypeId == typeId
										  select mk).ToList<Code>();
					serviceError = "Success";
					return typeCodes;
				}
				if (typeId == 3)
				{
					List<Code> transportCodes = (from mk in csmDatabaseContext.Codes
										  where mk.StatusId < 3 && mk.TypeId == 2 && mk.Gtin == product.Gtin
										  select mk).ToList<Code>();
					serviceError = "Success";
					return transportCodes;
				}
				// packType is read only on this path. If it is null here, the access throws and
				// the method returns null with the message.
				if (packType.RequestName == "SSCC")
				{
					List<Code> ssccCodes = (from mk in csmDatabaseContext.Codes
										  where mk.Gtin == product.Gtin && mk.StatusId < 3 && mk.TypeId == 1
										  select mk).ToList<Code>();
					serviceError = "Success";
					return ssccCodes;
				}
				List<Code> result = (from mk in csmDatabaseContext.Codes
									  where mk.Gtin == product.Gtin && mk.StatusId < 3 && mk.TypeId == 0
									  select mk).ToList<Code>();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Always limited to type 0. An empty gtin drops the gtin condition, and a negative status
		/// drops the status condition, so "" and -1 return every type 0 code.
		/// </summary>
		internal static List<Code> GetMarkingCodesByGtinAndStatus(string gtin, int status, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				List<Code> result;
				if (status >= 0)
				{
					if (gtin != "")
					{
						result = csmDatabaseContext.Codes.Where((Code mk) => mk.Gtin == gtin && mk.StatusId == status && mk.TypeId == 0).ToList<Code>();
					}
					else
					{
						result = csmDatabaseContext.Codes.Where((Code mk) => mk.StatusId == status && mk.TypeId == 0).ToList<Code>();
					}
				}
				else if (gtin != "")
				{
					result = csmDatabaseContext.Codes.Where((Code mk) => mk.Gtin == gtin && mk.TypeId == 0).ToList<Code>();
				}
				else
				{
					result = csmDatabaseContext.Codes.Where((Code mk) => mk.TypeId == 0).ToList<Code>();
				}
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Expires orders of categories 4 and 5 whose CreatedTimestamp is more than 30 days before
		/// SQLite's datetime(), then does the same to their product orders and codes. An order
		/// created 31 days ago qualifies; one created 29 days ago doesn't.
		/// </summary>
		public static bool RemoveExpiredOrders()
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				string sqlCommand = "update orders set OrderStatus = 'EXPIRED' where (CategoryId=4 or CategoryId=5)  and datetime(CreatedTimestamp, '+30 days') < datetime()";
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand);
				sqlCommand = "update productorders set productOrderStatus = 'EXPIRED' where OrderId in ( select OrderId from Orders where ( CategoryId = 4  or CategoryId=5)  and datetime( CreatedTimestamp, '+30 days') < datetime() )";
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand);
				// Codes of those orders with status below 4, or exactly 6 or 7, get status 31;
				// other statuses are kept. Like the two statements before it, this one finds
				// orders by age, not by the EXPIRED status.
				sqlCommand = "update codes set StatusId=31 where (StatusId<4 or StatusId=6 or StatusId=7) and OrderId in  (select OrderId from Orders where (CategoryId=4 or CategoryId=5)  and datetime(CreatedTimestamp, '+30 days') < datetime() )";
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand);
				return true;
			}
			catch (Exception)
			{
				// No message is returned. Statements that ran before the failure stay applied.
				return false;
			}
		}

		/// <summary>
		/// Builds one SELECT on Codes from the filter. The type condition is always present; the
		/// others are added only when the filter sets them. Numbers and dates are written into the
		/// SQL text, while gtin and shift go in as parameters.
		/// </summary>
		internal static List<Code> GetMarkingCodesByFilter(MarkingCodeFilter filter, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				List<object> parameters = new List<object>();
				string sql = "SELECT * FROM Codes where typeId=" + filter.TypeId.ToString();
				if (filter.Gtin != "")
				{
					sql = sql + " AND Gtin=@gtin";
					parameters.Add(new SQLiteParameter("gtin", filter.Gtin));
				}
				if (filter.StatusId >= 0)
				{
					sql = sql + " AND statusId=" + filter.StatusId.ToString();
				}
				if (filter.CheckDate)
				{
					// The date range on DATE(PrintedTimestamp) includes both ends, so equal begin
					// and end dates select that one day.
					sql = sql + " AND DATE(PrintedTimestamp) >= DATE('" + filter.BeginPrintedDate.ToString("yyyy-MM-dd") + "')";
					sql = sql + " AND DATE(PrintedTimestamp) <= DATE('" + filter.EndPrintedDate.ToString("yyyy-MM-dd") + "')";
				}
				// A null or empty ShiftNumber adds no shift condition.
				if (filter.ShiftNumber != "" && filter.ShiftNumber != null)
				{
					sql = sql + " AND shiftNumber=@shiftNumber";
					parameters.Add(new SQLiteParameter("shiftNumber", filter.ShiftNumber));
				}
				List<Code> result = csmDatabaseContext.Database.SqlQuery<Code>(sql, parameters.ToArray()).ToList<Code>();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Returns the distinct shift numbers of the codes that match the filter's type, gtin,
		/// status and dates. The filter's own ShiftNumber is not applied.
		/// </summary>
		internal static ObservableCollection<string> GetAviableShiftNumbersByFilter(MarkingCodeFilter filter, out string serviceError)
		{
			try
			{
				ObservableCollection<string> observableCollection = new ObservableCollection<string>();
				CsmDatabaseContext context = new CsmDatabaseContext();
				List<object> parameters = new List<object>();
				string sql = "SELECT distinct shiftNumber FROM Codes where  typeId=" + filter.TypeId.ToString();
				if (filter.Gtin != "")
				{
					sql = sql + " AND Gtin=@gtin";
					parameters.Add(new SQLiteParameter("gtin", filter.Gtin));
				}
				if (filter.StatusId >= 0)
				{
					sql = sql + " AND statusId=" + filter.StatusId.ToString();
				}
				if (filter.CheckDate)
				{
					sql = sql + " AND DATE(PrintedTimestamp) >= DATE('" + filter.BeginPrintedDate.ToString("yyyy-MM-dd") + "')";
					sql = sql + " AND DATE(PrintedTimestamp) <= DATE('" + filter.EndPrintedDate.ToString("yyyy-MM-dd") + "')";
				}
				List<string> shiftNumbers = context.Database.SqlQuery<string>(sql, parameters.ToArray()).ToList<string>();
				// An empty string is appended after the query's values. GetMarkingCodesByFilter
				// reads an empty ShiftNumber as no shift filter.
				shiftNumbers.Add("");
				foreach (string item in shiftNumbers)
				{
					observableCollection.Add(item);
				}
				serviceError = "Success";
				return observableCollection;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		internal static List<Code> GetMarkingCodesByGtinDateAndStatus(string gtin, int status, DateTime beginDate, DateTime endDate, bool checkDate, string type, out string serviceError)
		{
			try
			{
				// "CRPT" maps to 0, "SSCC" to 1 and "TRANSPORT" to 2. Any other string leaves -1
				// in the query, which matches only rows with typeId -1.
				int typeId = -1;
				switch (type)
				{
				case "CRPT":
					typeId = 0;
					break;
				case "SSCC":
					typeId = 1;
					break;
				case "TRANSPORT":
					typeId = 2;
					break;
				}
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				List<object> parameters = new List<object>();
				string sql = "SELECT * FROM Codes where typeId=" + typeId.ToString() + " ";
				if (gtin != "")
				{
					sql = sql + " AND Gtin=@gtin";
					parameters.Add(new SQLiteParameter("gtin", gtin));
				}
				if (status >= 0)
				{
					sql = sql + " AND statusId=" + status.ToString();
				}
				if (checkDate)
				{
					sql = sql + " AND DATE(PrintedTimestamp) >= DATE('" + beginDate.ToString("yyyy-MM-dd") + "')";
					sql = sql + " AND DATE(PrintedTimestamp) <= DATE('" + endDate.ToString("yyyy-MM-dd") + "')";
				}
				List<Code> result = csmDatabaseContext.Database.SqlQuery<Code>(sql, parameters.ToArray()).ToList<Code>();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		internal static IEnumerable<Code> GetMarkingCodesByProductDto(ProductDto productDto, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Returns codes of the DTO's gtin with status 2 or higher, of any type.
				List<Code> result = (from mk in csmDatabaseContext.Codes
					where mk.Gtin == productDto.Gtin && mk.StatusId >= 2
					select mk).ToList<Code>();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		/// <summary>
		/// Loads the gtin and type matches into memory, keeps those whose status is in statuses by
		/// comparing their text forms, and returns fresh Code copies. The join runs when the result
		/// is enumerated, after the method returns. A status listed twice yields each matching code
		/// twice. A null productDto gives an empty list and a message.
		/// </summary>
		internal static IEnumerable<Code> GetMarkingCodesByProductDtoAndStatusList(ProductDto productDto, List<int> statuses, int typeId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				if (productDto != null)
				{
					IEnumerable<Code> result = from mkl in (from mk in csmDatabaseContext.Codes
					where mk.Gtin == productDto.Gtin && mk.TypeId == typeId
					select mk).ToList<Code>()
					join st in statuses on mkl.StatusId.ToString() equals st.ToString()
					select new Code
					{
						// These copies aren't tracked by the context, so editing them changes
						// nothing in the database unless they are passed to a method such as
						// UpdateMarkingCode.
						MarkingCodeId = mkl.MarkingCodeId,
						StatusId = mkl.StatusId,
						TypeId = mkl.TypeId,
						Gtin = mkl.Gtin,
						UpdId = mkl.UpdId,
						PrintedTimestamp = mkl.PrintedTimestamp,
						PutReportId = mkl.PutReportId,
						PrintReportId = mkl.PrintReportId,
						DropoutReportId = mkl.DropoutReportId,
						AggregationReportId = mkl.AggregationReportId,
						ParentMarkingCodeId = mkl.ParentMarkingCodeId,
						MarkingCode = mkl.MarkingCode,
						ShiftNumber = mkl.ShiftNumber,
						CodeNumberInShift = mkl.CodeNumberInShift,
						OrderId = mkl.OrderId
					};
					serviceError = "Success";
					return result;
				}
				serviceError = "Нет доступных кодов";
				return new List<Code>();
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		internal static IEnumerable<Code> GetMarkingCodesByProductDtoAndStatus(ProductDto productDto, int statusId, int typeId, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				if (productDto != null)
				{
					// The single status is wrapped in a list so the same join as
					// GetMarkingCodesByProductDtoAndStatusList can be used.
					List<int> statuses = new List<int>
					{
						statusId
					};
					IEnumerable<Code> result = from mkl in (from mk in csmDatabaseContext.Codes
					where mk.Gtin == productDto.Gtin && mk.TypeId == typeId
					select mk).ToList<Code>()
					join st in statuses on mkl.StatusId.ToString() equals st.ToString()
					select new Code
					{
						MarkingCodeId = mkl.MarkingCodeId,
						StatusId = mkl.StatusId,
						TypeId = mkl.TypeId,
						Gtin = mkl.Gtin,
						UpdId = mkl.UpdId,
						PrintedTimestamp = mkl.PrintedTimestamp,
						PutReportId = mkl.PutReportId,
						PrintReportId = mkl.PrintReportId,
						DropoutReportId = mkl.DropoutReportId,
						AggregationReportId = mkl.AggregationReportId,
						ParentMarkingCodeId = mkl.ParentMarkingCodeId,
						MarkingCode = mkl.MarkingCode,
						ShiftNumber = mkl.ShiftNumber,
						CodeNumberInShift = mkl.CodeNumberInShift,
						OrderId = mkl.OrderId
					};
					serviceError = "Success";
					return result;
				}
				serviceError = "Нет доступных кодов";
				return new List<Code>();
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		internal static IEnumerable<Order> GetOrdersByProductCategory(int productCategory, out string serviceError)
		{
			try
			{
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Returns the orders whose CategoryId equals productCategory.
				List<Order> result = (from o in csmDatabaseContext.Orders
					where o.CategoryId == productCategory
					select o).ToList<Order>();
				serviceError = "Success";
				return result;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return null;
			}
		}

		public static List<string> GetReportsListByGtin(string gtin, int reportType, out string serviceError)
		{
			List<string> list = new List<string>();
			try
			{
				string reportColumn;
				string statusId;
				switch (reportType)
				{
				case 1:
					reportColumn = "printReportId";
					statusId = "3";
					break;
				case 2:
					reportColumn = "dropoutReportId";
					statusId = "9";
					break;
				case 3:
					reportColumn = "aggregationReportId";
					statusId = "12";
					break;
				default:
					// An unknown report type returns null here, while an exception below returns
					// the empty list instead.
					serviceError = "Unknown report";
					return null;
				}
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Each report type is tied to one fixed status: 1 with 3, 2 with 9, 3 with 12. Only
				// codes of this gtin are read.
				string sql = string.Format("select distinct {0} from codes c  where c.statusId ={1} and c.gtin = @p1", reportColumn, statusId);
				// Values are distinct, and codes with null in the report column add a null entry.
				list = csmDatabaseContext.Database.SqlQuery<string>(sql, new SQLiteParameter("p1", gtin)).ToList<string>();
				serviceError = "Success";
				return list;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return list;
			}
		}

		public static List<string> GetPutReportsListByGtin(string gtin, out string serviceError)
		{
			List<string> list = new List<string>();
			try
			{
				// Lists put report ids of this gtin's codes with status 4, leaving out empty and
				// null ids.
				list = new CsmDatabaseContext().Database.SqlQuery<string>("select distinct putReportId from codes c  where c.statusId =4 and c.gtin = @p1 and putReportId!=\"\" and putReportId is not null", new SQLiteParameter("p1", gtin)).ToList<string>();
				serviceError = "Success";
				return list;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return list;
			}
		}

		public static List<Code> GetAggregationCodesByPutReportId(string putReportId, out string serviceError)
		{
			List<Code> list = new List<Code>();
			try
			{
				// Works in two steps: it finds the aggregation report ids of the codes that carry
				// this put report, then returns every code that has one of those ids. If put
				// report P is on codes A and B, with aggregation ids G1 and null, the result is
				// all codes with G1, including ones without P.
				list = new CsmDatabaseContext().Database.SqlQuery<Code>("select * from codes where aggregationReportId in (select distinct aggregationReportId from codes c  where c.putReportId = @p1 and aggregationReportId is not null)", new SQLiteParameter("p1", putReportId)).ToList<Code>();
				serviceError = "Success";
				return list;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return list;
			}
		}

		public static bool UpdateMarkingCodesStatusByReportId(string reportId, int statusId, out string serviceError)
		{
			try
			{
                // The non-short-circuit | evaluates both sides; with a null reportId, reportId ==
                // "" is simply false, so nothing throws.
                if (reportId == null | reportId == "")
                {
                    serviceError = "Неопределенный отчет";
                    System.Console.WriteLine("Неопределенный отчет при обновлении статуса");
                    return false;
                }
                else {
					CsmDatabaseContext context = new CsmDatabaseContext();
					// Matches codes whose print, dropout or aggregation report id, or UpdId,
					// equals reportId. Only ids are read, and each becomes a stub Code that holds
					// just the id and the new status.
					IEnumerable<Code> codeStubs = (from c in (from c in context.Codes
													  where c.PrintReportId == reportId | c.DropoutReportId == reportId | c.AggregationReportId == reportId | c.UpdId == reportId
													  select c.MarkingCodeId).AsEnumerable<string>()
										   select new Code
										   {
											   MarkingCodeId = c,
											   StatusId = statusId
										   });
					foreach (Code item in codeStubs)
					{
						// Attaching the stub and flagging only StatusId makes SaveChanges issue an
						// update of that one column keyed by MarkingCodeId, without loading the
						// full rows.
						context.Codes.Attach(item);
						context.Entry(item).Property((Code c) => c.StatusId).IsModified = true;
					}
					context.SaveChanges();
					serviceError = "Success";
					return true;
				}
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		public static bool UpdateMarkingCodesStatusByPutReportId(string reportId, int statusId, out string serviceError)
		{
			try
			{
				if (reportId == null || reportId == "")
				{
					serviceError = "Недопустимое значение отчета о вводе в оборот";
					return false;
				}
				CsmDatabaseContext context = new CsmDatabaseContext();
				// Uses the same stub-and-flag update as UpdateMarkingCodesStatusByReportId,
				// restricted to codes whose PutReportId equals reportId.
				IEnumerable<Code> codeStubs = (from c in (from c in context.Codes
					where c.PutReportId == reportId
					select c.MarkingCodeId).AsEnumerable<string>()
					select new Code
					{
						MarkingCodeId = c,
						StatusId = statusId
					});
				foreach (Code item in codeStubs)
				{
					context.Codes.Attach(item);
					context.Entry(item).Property((Code c) => c.StatusId).IsModified = true;
				}
				context.SaveChanges();
				{
					// Aggregation codes found by GetAggregationCodesByPutReportId get the status
					// and this PutReportId through UpdateMarkingCode, one context each. Their
					// errors are ignored and the method still returns true. A failed lookup yields
					// an empty list, so the loop does nothing.
					foreach (Code aggregationCode in GetAggregationCodesByPutReportId(reportId, out string _))
					{
						aggregationCode.StatusId = statusId;
                        aggregationCode.PutReportId = reportId;
						UpdateMarkingCode(aggregationCode, out string _);
					}
					serviceError = "Success";
					return true;
				}
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		public static bool UpdateMarkingCodesStatusByPutReportIdNew(string reportId, int statusId, out string serviceError)
		{
			try
			{
				if (reportId == null || reportId == "")
				{
					serviceError = "Недопустимое значение отчета о вводе в оборот";
					return false;
				}
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Runs two updates: first the codes with this put report, then their direct
				// children.
				string sqlCommand = "update codes set statusId=" + statusId.ToString() + " where putReportId=@p1 ";
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand, new SQLiteParameter("p1", reportId));
				csmDatabaseContext.SaveChanges();
				// Children are found through their parent's PutReportId, not through their own.
				sqlCommand = "update codes set StatusId = '" + statusId.ToString() + "' where ParentMarkingCodeId in ( select MarkingCodeId from codes where PutReportId = @p1)";
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand, new SQLiteParameter("p1", reportId));
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		public static bool UpdateMarkingCodesStatusByAggregationReportIdNew(string reportId, int statusId, out string serviceError)
		{
			try
			{
				if (reportId == null || reportId == "")
				{
					serviceError = "Недопустимое значение отчета об агрегации ";
					return false;
				}
				CsmDatabaseContext csmDatabaseContext = new CsmDatabaseContext();
				// Updates only the codes that carry this aggregation report; their children are
				// not changed.
				string sqlCommand = "update codes set statusId=" + statusId.ToString() + " where aggregationReportId=@p1 ";
				csmDatabaseContext.Database.ExecuteSqlCommand(sqlCommand, new SQLiteParameter("p1", reportId));
				csmDatabaseContext.SaveChanges();
				serviceError = "Success";
				return true;
			}
			catch (Exception ex)
			{
				serviceError = ex.Message;
				return false;
			}
		}

		/// <summary>
		/// Returns the GS1.Parse2String form of each direct child's marking code, in query order.
		/// No children gives an empty array, and an error gives null.
		/// </summary>
		internal static string[] GetSntinsByGroupCode(Code groupCode)
		{
			try
			{
				CsmDatabaseContext context = new CsmDatabaseContext();
				List<Code> list = (from c in context.Codes
					where c.ParentMarkingCodeId == groupCode.MarkingCodeId
					select c).ToList<Code>();
				string[] sntins = new string[list.Count];
				int index = 0;
				foreach (Code item in list)
				{
					sntins[index] = GS1.Parse2String(item.MarkingCode);
					index++;
				}
				return sntins;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
