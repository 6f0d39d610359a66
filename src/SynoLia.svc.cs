/*
 * Builds JSON replies for a mobile app's scheme and order requests, always as a serialized list
 * whose single entry carries Status and StatusMsg. Each public method parses the JSON request into
 * a DataSet, checks the first table for required columns, and authenticates the caller before
 * touching anything else. Authentication fetches a pipe-joined pair for the EmployeeId, derives a
 * session value from it, and compares that value with the supplied SessionId. The two scheme
 * methods turn stored-procedure rows into scheme dictionaries, each with a nested Voucher product
 * list and absolute image URLs built from sDomainName. The order method writes an order header,
 * then its product and scheme lines, then the stockist links. Any exception, including validation
 * failures, is caught and returned as an error entry, so callers never see a thrown exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Data;
using System.ServiceModel.Web;
using System.Web.Script.Serialization;
using System.Data.SqlClient;

namespace SynoLia
{
	public partial class Service1 : IService1
	{
		/// <summary>
		/// Expects the first request table to hold one header row with the Amount and credentials,
		/// and an optional second table of special-product rows (ProductId, Amount). Special
		/// products are matched first and their amounts are taken off the total; whatever remains
		/// is then spent greedily on schemes grouped by eligibility price.
		/// </summary>
		public string Scheme_Get_Details_By_Amount_N_SpecialProduct(string requestData)
		{
			// losingAmt is the running balance for the greedy phase; it starts from amount after
			// any special-product deductions.
			string sch_dtls = ""; double losingAmt = 0;
			JavaScriptSerializer ser = new JavaScriptSerializer();
			List<Dictionary<string, object>> lst = new List<Dictionary<string, object>>();
			List<Dictionary<string, object>> lstProduct = new List<Dictionary<string, object>>();
			Dictionary<string, object> drPrdct;
			Dictionary<string, object> dr;
			List<Dictionary<string, object>> msgLst = new List<Dictionary<string, object>>();
			try
			{
				DataSet ds = Helper.convertJsonStringToDataSet(requestData);
				if (ds.Tables[0].Rows.Count > 0)
				{
					// The second table is used only when exactly two tables arrive; with three or
					// more it is ignored and only the greedy phase runs.
					DataTable dtbl = ds.Tables[0]; DataTable dtbl1 = (ds.Tables.Count == 2) ? ds.Tables[1] : null;
					if (!dtbl.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
					if (!dtbl.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
					if (!dtbl.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
					if (!dtbl.Columns.Contains("Amount")) throw new Exception("Amount Missing");
					string empId_key = Convert.ToString(dtbl.Rows[0]["EmployeeId"]);
					string sessionId_key = Convert.ToString(dtbl.Rows[0]["SessionId"]);
					double amount = Convert.ToDouble(dtbl.Rows[0]["Amount"]);

					string[] paramsArray = { "@EmployeeId" };
					object[] paramsValue = { empId_key };
					List<SqlParameter> sqlParams = new List<SqlParameter>();
					sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray, paramsValue);

					object obje = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
					if (obje != null)
					{
						// The login procedure's scalar is split on '|', and both parts feed the
						// session generator; a value without '|' makes index 1 throw, which
						// becomes an error reply.
						string[] empPwdAndName = Convert.ToString(obje).Split('|');
						string inDBSessionId = Helper.Generate_N_Validate_Session(empPwdAndName[0], empPwdAndName[1]);
						// The comparison is exact and case-sensitive, so a client must send back
						// the session string exactly as it was issued.
						if (inDBSessionId == sessionId_key)
						{
							// Reset for every special product, so each product can match at most
							// one scheme row.
							bool amountSubtracted = false;
							if (dtbl1 != null)
							{
								foreach (DataRow innerDr in dtbl1.Rows)
								{
									amountSubtracted = false;
									double SpPrdctlosingAmt = Convert.ToDouble(innerDr["Amount"]);
									string[] paramsArray1 = { "@ProductId" };
									object[] paramsValue1 = { Convert.ToInt64(innerDr["ProductId"]) };
									sqlParams = new List<SqlParameter>();
									sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray1, paramsValue1);

									DataSet dsScheme = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_SpecialProductId", sqlParams.ToArray());
									if (dsScheme.Tables.Count > 0)
									{
										if (dsScheme.Tables[0].Rows.Count > 0)
										{
											foreach (DataRow dr1 in dsScheme.Tables[0].Rows)
											{
												if (amountSubtracted) break;
												// Counts how many times the scheme's price fits into
												// this product's amount, rounded down; for example,
												// amount 250 and EligibilityCriteriaPrice 100 give
												// 2. A price of 0 makes the double division
												// infinite, and Convert.ToDecimal then throws, which
												// ends in an error reply.
												decimal remain = Math.Floor((Convert.ToDecimal(SpPrdctlosingAmt / Convert.ToDouble(dr1["EligibilityCriteriaPrice"]))));

												// When remain is 0, no entries are added and
												// amountSubtracted stays false, so the next scheme
												// row for the same product is tried.
												for (int i = 0; i < remain; i++)
												{
													dr = new Dictionary<string, object>();
													// A fresh product list per entry keeps the Voucher
													// lists of repeated entries separate.
													lstProduct = new List<Dictionary<string, object>>();
													foreach (DataColumn col in dsScheme.Tables[0].Columns)
													{
														if (col.ColumnName == "SchemeId")
														{
															dr.Add(col.ColumnName, ((dr1[col]) == DBNull.Value) ? "" : dr1[col]);
															// Runs once per emitted entry, so a scheme repeated
															// remain times is queried remain times.
															DataSet ds1 = SqlHelper.ExecuteDataset(connString, "Scheme_Product_Get_By_SchemeId", new object[] { Convert.ToInt64(dr1["SchemeId"]) });
															// When the scheme has no products, the entry simply
															// has no Voucher key.
															if (ds1.Tables[0].Rows.Count > 0)
															{
																for (int j = 0; j < ds1.Tables[0].Rows.Count; j++)
																{
																	drPrdct = new Dictionary<string, object>();
																	drPrdct.Add("SchemeId", Convert.ToString(dr1["SchemeId"]));
																	// Placeholder voucher fields; a real voucher code is
																	// generated only when the order is placed.
																	drPrdct.Add("VoucherId", "0");
																	drPrdct.Add("VoucherCode", "");
																	drPrdct.Add("IsUsed", false);
																	drPrdct.Add("ProductId", ds1.Tables[0].Rows[j]["ProductId"]);
																	drPrdct.Add("ProductName", ds1.Tables[0].Rows[j]["ProductName"]);
																	// Stored image names are trimmed and prefixed with
																	// the site root and the product media folder to form
																	// a full URL.
																	drPrdct.Add("ProductImageName", sDomainName + "admin/media/product/" + Convert.ToString(ds1.Tables[0].Rows[j]["ProductImageName"]).Trim());
																	drPrdct.Add("ProductMRP", ds1.Tables[0].Rows[j]["MRP"]);
																	drPrdct.Add("ProductQty", ds1.Tables[0].Rows[j]["Quantity"]);
																	lstProduct.Add(drPrdct);
																}
																dr.Add("Voucher", lstProduct);
															}
														}
														else if (col.ColumnName == "SchemePhoto")
														{
															dr.Add(col.ColumnName, sDomainName + "img/scheme-imgs/" + Convert.ToString(dr1[col]));
														}
														else
															dr.Add(col.ColumnName, ((dr1[col]) == DBNull.Value) ? "" : dr1[col]);
													}
													lst.Add(dr);
													// For remain 1 this ends after the single entry. For
													// larger values the next check ends on the last
													// pass, so the scheme appears exactly remain times,
													// for example twice for 250 against 100.
													if (remain == 1)
													{
														// Free-gift schemes leave the total untouched.
														// Otherwise the whole product amount (250, not 200)
														// is deducted, and the greedy phase never spends it
														// again.
														if (!Convert.ToBoolean(dr1["isFreeGift"]))
															amount -= SpPrdctlosingAmt;
														// Setting the flag makes the foreach over scheme
														// rows stop at its next row, so only the first
														// qualifying scheme counts for this product.
														amountSubtracted = true; break;
													}
													if (i == remain - 1)
													{
														if (!Convert.ToBoolean(dr1["isFreeGift"]))
															amount -= SpPrdctlosingAmt;
														amountSubtracted = true; break;
													}
												}
											}
										}
									}
								}
							}
							// Column 0 of each row is taken as an eligibility price. Row 0 is the
							// entry threshold, and the rows are scanned from last to first.
							DataSet dsSchemes = SqlHelper.ExecuteDataset(connString, "SchemeMaster_Get_By_EligibilityPrice_min_max");
							losingAmt = amount;
							if (dsSchemes.Tables[0].Rows.Count > 0)
							{
								DataTable dtSchemes = dsSchemes.Tables[0];
								// The amount must be strictly above the first price to start,
								// although the loop below continues while it is at least that
								// price; an amount exactly equal to it gets no general schemes.
								if (losingAmt > Convert.ToInt32(dtSchemes.Rows[0][0]))
								{
									int dtRowCount = dtSchemes.Rows.Count;
									// Greedy spend, worked example: prices [100, 500] and balance
									// 750. The first pass takes 500 (balance 250), the second
									// takes 100 (150), the third takes 100 (50), and the loop then
									// stops.
									while (losingAmt >= Convert.ToInt32(dtSchemes.Rows[0][0]))
									{
										// Scanning from the end, the first price not above the
										// balance is picked, and the break below restarts the scan
										// after each deduction.
										for (int j = dtRowCount - 1; j >= 0; j--)
										{
											if (losingAmt >= Convert.ToInt32(dtSchemes.Rows[j][0]))
											{
												int divident = Convert.ToInt32(losingAmt) / Convert.ToInt32(dtSchemes.Rows[j][0]);
												// Guards a zero or negative quotient by deducting
												// the price without adding any schemes.
												if (divident <= 0)
												{
													losingAmt -= Convert.ToInt32(dtSchemes.Rows[j][0]);
													break;
												}
												double EligibilityPrice = Convert.ToInt32(dtSchemes.Rows[j][0]);
												string[] paramsArray1 = { "@EligibilityPrice" };
												object[] paramsValue1 = { EligibilityPrice };
												sqlParams = new List<SqlParameter>();
												sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray1, paramsValue1);

												// Every scheme row sharing this price is added once
												// per deduction, so one step can add several scheme
												// entries.
												DataSet dsSchemes1 = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_EligibilityPrice", sqlParams.ToArray());
												if (dsSchemes1.Tables.Count > 0)
												{
													if (dsSchemes1.Tables[0].Rows.Count > 0)
													{
														foreach (DataRow dr1 in dsSchemes1.Tables[0].Rows)
														{
															dr = new Dictionary<string, object>();
															lstProduct = new List<Dictionary<string, object>>();
															foreach (DataColumn col in dsSchemes1.Tables[0].Columns)
															{
																if (col.ColumnName == "SchemeId")
																{
																	dr.Add(col.ColumnName, ((dr1[col]) == DBNull.Value) ? "" : dr1[col]);
																	DataSet ds1 = SqlHelper.ExecuteDataset(connString, "Scheme_Product_Get_By_SchemeId", new object[] { Convert.ToInt64(dr1["SchemeId"]) });
																	if (ds1.Tables[0].Rows.Count > 0)
																	{
																		for (int k = 0; k < ds1.Tables[0].Rows.Count; k++)
																		{
																			drPrdct = new Dictionary<string, object>();
																			drPrdct.Add("SchemeId", Convert.ToString(dr1["SchemeId"]));
																			drPrdct.Add("VoucherId", "0");
																			drPrdct.Add("VoucherCode", "");
																			drPrdct.Add("IsUsed", false);
																			drPrdct.Add("ProductId", ds1.Tables[0].Rows[k]["ProductId"]);
																			drPrdct.Add("ProductName", ds1.Tables[0].Rows[k]["ProductName"]);
																			drPrdct.Add("ProductImageName", sDomainName + "admin/media/product/" + Convert.ToString(ds1.Tables[0].Rows[k]["ProductImageName"]).Trim());
																			drPrdct.Add("ProductMRP", ds1.Tables[0].Rows[k]["MRP"]);
																			drPrdct.Add("ProductQty", ds1.Tables[0].Rows[k]["Quantity"]);
																			lstProduct.Add(drPrdct);
																		}
																		dr.Add("Voucher", lstProduct);
																	}
																}
																else if (col.ColumnName == "SchemePhoto")
																{
																	dr.Add(col.ColumnName, sDomainName + "img/scheme-imgs/" + Convert.ToString(dr1[col]));
																}
																else
																	dr.Add(col.ColumnName, ((dr1[col]) == DBNull.Value) ? "" : dr1[col]);
															}
															lst.Add(dr);
														}
													}
												}
												// Exactly one price is deducted per pass, however
												// many times it fits, so a balance of 1000 against
												// price 500 takes two passes and adds the schemes
												// twice.
												losingAmt -= Convert.ToInt32(dtSchemes.Rows[j][0]);
												break;
											}
										}
									}
								}
							}
							// An empty result is reported as an error, even when authentication
							// and parsing succeeded.
							if (lst.Count > 0)
							{
								Dictionary<string, object> msg = new Dictionary<string, object>();
								msg.Add("Schemes", lst);
								msg.Add("Status", "success");
								msg.Add("StatusMsg", "Select below available scratch cards.");
								msgLst.Add(msg);
								sch_dtls = ser.Serialize(msgLst);
								sch_dtls = sch_dtls.Replace(@"\u0026", "&");
							}
							else { throw new Exception("No Record Found"); } // return Error on No Record Found.
						}
						else // For Session_Id
						{
							throw new Exception("Invalid SessionId or SessionId is not valid.");
						}
					}
					else
					{
						throw new Exception("Invalid SessionId or EmployeeId.");
					}
				}
				else { throw new Exception(requestData); }
			}
			catch (Exception ex1)
			{
				// Entries already collected in lst stay in the reply, ahead of the error entry.
				dr = new Dictionary<string, object>();
				dr.Add("Status", "error");
				dr.Add("StatusMsg", ex1.Message.ToString());
				lst.Add(dr);
				sch_dtls = ser.Serialize(lst);
			}
			// Runs on both success and error output before the string is returned.
			return sch_dtls.Replace("u0026", "&");
		}
		/// <summary>
		/// Lists the schemes linked to one special product for a single Amount, with no greedy
		/// follow-up and no deduction tracking. It uses the same header validation, authentication
		/// and reply shape as the method above.
		/// </summary>
		public string Special_Scheme_Get_Details_By_Value(string requestData)
		{
			string sch_dtls = "";
			JavaScriptSerializer ser = new JavaScriptSerializer();
			List<Dictionary<string, object>> lst = new List<Dictionary<string, object>>();
			List<Dictionary<string, object>> lstProduct = new List<Dictionary<string, object>>();
			Dictionary<string, object> drPrdct;
			Dictionary<string, object> dr;
			List<Dictionary<string, object>> msgLst = new List<Dictionary<string, object>>();
			try
			{
				DataSet ds = Helper.convertJsonStringToDataSet(requestData);
				if (ds.Tables[0].Rows.Count > 0)
				{
					DataTable dtbl = ds.Tables[0];
					if (!dtbl.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
					if (!dtbl.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
					if (!dtbl.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
					if (!dtbl.Columns.Contains("Amount")) throw new Exception("Amount Missing");
					if (!dtbl.Columns.Contains("Amount")) throw new Exception("Amount Missing");
					if (!dtbl.Columns.Contains("ProductId")) throw new Exception("ProductId Missing");
					string empId_key = Convert.ToString(dtbl.Rows[0]["EmployeeId"]);
					string sessionId_key = Convert.ToString(dtbl.Rows[0]["SessionId"]);
					double amount = Convert.ToDouble(dtbl.Rows[0]["Amount"]);
					// ProductId is read from the header row itself, not from a second table.
					long productId = Convert.ToInt64(dtbl.Rows[0]["ProductId"]);

					string[] paramsArray = { "@EmployeeId" };
					object[] paramsValue = { empId_key };
					List<SqlParameter> sqlParams = new List<SqlParameter>();
					sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray, paramsValue);

					object obje = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
					if (obje != null)
					{
						string[] empPwdAndName = Convert.ToString(obje).Split('|');
						string inDBSessionId = Helper.Generate_N_Validate_Session(empPwdAndName[0], empPwdAndName[1]);
						if (inDBSessionId == sessionId_key)
						{
							string[] paramsArray1 = { "@ProductId" };
							object[] paramsValue1 = { productId };
							sqlParams = new List<SqlParameter>();
							sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray1, paramsValue1);

							DataSet dsScheme = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, "SchemeMaster_Get_By_SpecialProductId", sqlParams.ToArray());
							if (dsScheme.Tables.Count > 0 && dsScheme.Tables[0].Rows.Count > 0)
							{
								foreach (DataRow dr1 in dsScheme.Tables[0].Rows)
								{
									// Unlike the floored count above, this quotient stays
									// fractional, and the loop below runs while i is below it. For
									// example, amount 250 and price 100 give 2.5 and three
									// entries, while 200 gives exactly two.
									double remain = amount / Convert.ToDouble(dr1["EligibilityCriteriaPrice"]);
									// Every scheme row for the product is processed; nothing stops
									// after the first match.
									for (int i = 0; i < remain; i++)
									{
										dr = new Dictionary<string, object>();
										lstProduct = new List<Dictionary<string, object>>();
										foreach (DataColumn col in dsScheme.Tables[0].Columns)
										{
											if (col.ColumnName == "SchemeId")
											{
												dr.Add(col.ColumnName, ((dr1[col]) == DBNull.Value) ? "" : dr1[col]);
												// One product lookup per emitted entry, as in the
												// method above.
												DataSet ds1 = SqlHelper.ExecuteDataset(connString, "Scheme_Product_Get_By_SchemeId", new object[] { Convert.ToInt64(dr1["SchemeId"]) });
												if (ds1.Tables[0].Rows.Count > 0)
												{
													for (int j = 0; j < ds1.Tables[0].Rows.Count; j++)
													{
														drPrdct = new Dictionary<string, object>();
														drPrdct.Add("SchemeId", Convert.ToString(dr1["SchemeId"]));
														drPrdct.Add("VoucherId", "0");
														drPrdct.Add("VoucherCode", "");
														drPrdct.Add("IsUsed", false);
														drPrdct.Add("ProductId", ds1.Tables[0].Rows[j]["ProductId"]);
														drPrdct.Add("ProductName", ds1.Tables[0].Rows[j]["ProductName"]);
														drPrdct.Add("ProductImageName", sDomainName + "admin/media/product/" + Convert.ToString(ds1.Tables[0].Rows[j]["ProductImageName"]).Trim());
														drPrdct.Add("ProductMRP", ds1.Tables[0].Rows[j]["MRP"]);
														drPrdct.Add("ProductQty", ds1.Tables[0].Rows[j]["Quantity"]);
														lstProduct.Add(drPrdct);
													}
													// The Voucher key is present only when the scheme
													// has at least one product row.
													dr.Add("Voucher", lstProduct);
												}
											}
											else if (col.ColumnName == "SchemePhoto")
											{
												dr.Add(col.ColumnName, sDomainName + "img/scheme-imgs/" + Convert.ToString(dr1[col]));
											}
											else
												dr.Add(col.ColumnName, ((dr1[col]) == DBNull.Value) ? "" : dr1[col]);
										}
										lst.Add(dr);
									}
								}
								// The success reply is built even when every quotient was zero or
								// negative, so Schemes may be an empty list.
								Dictionary<string, object> msg = new Dictionary<string, object>();
								msg.Add("Schemes", lst);
								msg.Add("Status", "success");
								msg.Add("StatusMsg", "Select below available scratch cards.");
								msgLst.Add(msg);
								sch_dtls = ser.Serialize(msgLst);
								sch_dtls = sch_dtls.Replace(@"\u0026", "&");
							}
							else { throw new Exception("No Records Found."); } // return Error on No Record Found.
						}
						else // For Session_Id
						{
							throw new Exception("Invalid SessionId or SessionId is not valid.");
						}
					}
					else
					{
						throw new Exception("Invalid SessionId or EmployeeId.");
					}
				}
				else { throw new Exception(requestData); }
			}
			catch (Exception ex1)
			{
				dr = new Dictionary<string, object>();
				dr.Add("Status", "error");
				dr.Add("StatusMsg", ex1.Message.ToString());
				lst.Add(dr);
				sch_dtls = ser.Serialize(lst);
			}
			return sch_dtls.Replace("u0026", "&");
		}
		/// <summary>
		/// Places an order for an authenticated employee. The request carries a header table, a
		/// ProductDetails table and an optional SchemeDetails table, and the reply holds the
		/// generated order number.
		/// </summary>
		public string Order_Placed_Via_APP(string requestData)
		{
			string results = "";
			JavaScriptSerializer ser = new JavaScriptSerializer();
			List<Dictionary<string, object>> lst = new List<Dictionary<string, object>>();
			Dictionary<string, object> dr;
			string orderNo = "";
			try
			{
				DataSet ds = Helper.convertJsonStringToDataSet(requestData);
				if (ds.Tables[0].Rows.Count > 0)
				{
					DataTable dtblHeader = ds.Tables[0];
					// Fetched by name; if the request has no ProductDetails table the column check
					// below dereferences null, and the resulting exception becomes an error reply.
					DataTable dtblProducts = ds.Tables["ProductDetails"];
					DataTable dtblScheme = (ds.Tables.Contains("SchemeDetails")) ? ds.Tables["SchemeDetails"] : null;
					if (!dtblHeader.Columns.Contains("EmployeeId")) throw new Exception("EmployeeId Missing");
					if (!dtblHeader.Columns.Contains("SessionID")) throw new Exception("SessionId Missing");
					if (!dtblHeader.Columns.Contains("DeviceID")) throw new Exception("DeviceID Missing");
					if (!dtblHeader.Columns.Contains("StockistId")) throw new Exception("StockistId Missing");
					if (!dtblHeader.Columns.Contains("TourPlanDetailId")) throw new Exception("TourPlanDetailId Missing");
					if (!dtblHeader.Columns.Contains("TotalAmount")) throw new Exception("TotalAmount Missing");
					if (!dtblHeader.Columns.Contains("Remark")) throw new Exception("Remark Missing");
					if (!dtblProducts.Columns.Contains("ProductId")) throw new Exception("ProductId Missing in Product Details");
					if (!dtblProducts.Columns.Contains("Qty")) throw new Exception("Qty Missing in Product Details");
					if (!dtblProducts.Columns.Contains("SchemeFlag")) throw new Exception("SchemeFlag Missing in Product Details");
					string phoneNo = "";
					// Phone1 is optional; when present and non-empty it is confirmed against the
					// tour-plan record before the order is created.
					if (dtblHeader.Columns.Contains("Phone1")) phoneNo = Convert.ToString(dtblHeader.Rows[0]["Phone1"]);
					string empId_key = Convert.ToString(dtblHeader.Rows[0]["EmployeeId"]);
					string sessionId_key = Convert.ToString(dtblHeader.Rows[0]["SessionId"]);
					string voucherCode = "";
					string[] paramsArray = { "@EmployeeId" };
					object[] paramsValue = { empId_key };
					List<SqlParameter> sqlParams = new List<SqlParameter>();
					sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray, paramsValue);
					
					object obje = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Login_Get_By_EmployeeId_4_App_Authentication", sqlParams.ToArray());
					if (obje != null)
					{
						string[] empPwdAndName = Convert.ToString(obje).Split('|');
						string inDBSessionId = Helper.Generate_N_Validate_Session(empPwdAndName[0], empPwdAndName[1]);
						if (inDBSessionId == sessionId_key)
						{
							long empId = Convert.ToInt64(empId_key);
							long tourPlanDetailId = Convert.ToInt64(dtblHeader.Rows[0]["TourPlanDetailId"]);
							string stockistId = Convert.ToString(dtblHeader.Rows[0]["StockistId"]);
							// StockistId may be a comma-separated list. The first id becomes the
							// order's stockist and must parse as a number, while the full string
							// goes to orderStockistSave later.
							long orderToStkstId = Convert.ToInt64(stockistId.Split(',')[0]);
							// Either branch yields the same TotalAmount value converted to
							// decimal; a non-numeric value throws here.
							decimal totalAmount = Convert.ToDecimal((Convert.ToDecimal(dtblHeader.Rows[0]["TotalAmount"]) == 0) ? 0 : dtblHeader.Rows[0]["TotalAmount"]);
							string remark = Convert.ToString(dtblHeader.Rows[0]["Remark"]);
							// Orders are written only when tied to a positive tour-plan detail id.
							if (tourPlanDetailId > 0)
							{
								if (!string.IsNullOrEmpty(phoneNo))
								{
									SqlHelper.ExecuteNonQuery(connString, "BusinessPartner_Confirm_PhoneNo_Via_TourPlanDetailId", new object[] { tourPlanDetailId, phoneNo });
								}
								bool placedViaEmp = true;
								// The order number is produced before saving and reused in the
								// success message.
								orderNo = Helper.Order_Get_New_OrderNo(connString);
								string[] paramsArray1 = { "@OrderNo", "@TourPlanDetailId", "@EmployeeId", "@StockistId", "@TotalAmount", "@Remark", "@OrderViaEmployee" };
								object[] paramsValue1 = { orderNo, tourPlanDetailId, empId, orderToStkstId, totalAmount, remark, placedViaEmp };
								sqlParams = new List<SqlParameter>();
								sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray1, paramsValue1);
								// The procedure's scalar is read as the new order id, and a value
								// of 0 or less is treated as a failed save.
								long orderId = Convert.ToInt64(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, "Order_Save_Via_App", sqlParams.ToArray()));
								if (orderId > 0)
								{
									foreach (DataRow dr1 in dtblProducts.Rows)
									{
										int FreeQuantity = 0;
										// Qty goes through Convert.ToInt16, so a quantity above
										// 32767 throws and the request fails after the header is
										// already saved.
										long prodId = Convert.ToInt64(dr1["ProductId"]); int prodQty = Convert.ToInt16(dr1["Qty"]);
										double prodAmount = 0;
										// Rows with a ProductId of 0 or less are skipped silently.
										if (prodId > 0)
										{
											string[] paramsArray2 = { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
											// Ordinary lines are saved with amount 0, no scheme,
											// voucher id 0 and an empty voucher code; pricing is
											// applied only to scheme lines.
											object[] paramsValue2 = { orderId, prodId, prodQty, prodAmount, false, 0, 0, FreeQuantity, "" };
											sqlParams = new List<SqlParameter>();
											sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray2, paramsValue2);
											SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", sqlParams.ToArray());
										}
									}
									if (dtblScheme != null)
									{
										if (dtblScheme.Rows.Count > 0)
										{
											foreach (DataRow dr2 in dtblScheme.Rows)
											{
												// Each scheme line gets its own code, built from an
												// upper-cased 10-character GUID-based string
												// followed by a numeric date-time value.
												voucherCode = Helper.GetRandomPasswordUsingGUID(10).ToUpper() + Helper.getRandomNumericDateTimeValue();
												long schemeId = Convert.ToInt64(dr2["SchemeId"]);
												// Scheme lines always have quantity 1, whatever the
												// app sent.
												long prodId = Convert.ToInt64(dr2["ProductId"]); int prodQty = 1;
												// The line amount is looked up from the product's
												// PTR price rather than taken from the request.
												double prodAmount = Convert.ToDouble(SqlHelper.ExecuteScalar(connString, "Order_Products_PTR_Amount_Get_By_ProductId", new object[] { prodId }));
												bool isShcheme = Convert.ToBoolean(dr2["SchemeOpted"]);
												long voucherId = Convert.ToInt64(dr2["VoucherId"]);
												string[] paramsArray2 = { "@OrderId", "@ProductId", "@Qty", "@Amount", "@SchemeOpted", "@VoucherId", "@SchemeId", "@FreeQuantity", "@VoucherCode" };
												object[] paramsValue2 = { orderId, prodId, prodQty, prodAmount, isShcheme, voucherId, schemeId, 0, voucherCode };
												sqlParams = new List<SqlParameter>();
												sqlParams = SqlHelper.Set_SQL_Parameters(paramsArray2, paramsValue2);
												SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, "Order_Products_Save_Via_App", sqlParams.ToArray());
											}
										}
									}
									// Called only after a positive order id, with the unsplit
									// stockist string, so every listed stockist can be linked to
									// the order.
									orderStockistSave(orderId, stockistId, connString);
								}
								else throw new Exception("Order could not be saved.");
								// on success
								dr = new Dictionary<string, object>();
								dr.Add("Status", "success");
								dr.Add("StatusMsg", "Order has been successfully placed. Order No:" + orderNo);
								lst.Add(dr);
								results = ser.Serialize(lst);
							}
							else
								throw new Exception("Something went wrong. We cannot find Tour Plan Detail Info.");
						}
						else // For Session_Id
						{
							throw new Exception("Invalid SessionId or SessionId is not valid.");
						}
					}
					else
					{
						throw new Exception("Invalid SessionId or EmployeeId.");
					}
				}
				else { throw new Exception(requestData); }
			}
			catch (Exception ex1)
			{
				// A failure midway (for example, a bad scheme row) leaves earlier writes in place,
				// and the reply holds only the error entry.
				dr = new Dictionary<string, object>();
				dr.Add("Status", "error");
				dr.Add("StatusMsg", ex1.Message.ToString());
				lst.Add(dr);
				results = ser.Serialize(lst);
			}
			return results;
		}
	}
}
