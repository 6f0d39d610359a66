/*
 * Exercises the BM side of tour planning through the shared service fixture. It covers saving,
 * listing, reading, editing and deleting plans in both the first app's form and v2, plus duplicate
 * dates, deviations and field-visit additions. Helpers insert headquarters, areas, retailers and
 * stockists directly, and build the request bodies for the v1 and v2 saves. Ok wraps each call
 * that must succeed, and Ids turns a response list into sorted ids so assertions ignore response
 * order. Dates are fixed in 2026, so the weekday and week-of-month checks hold whatever day the
 * tests run.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>Tour plans of a BM (v1 and v2), deviations, plans made during a field visit, and
    /// the search of retailers and stockists to plan.</summary>
    [Collection("service")]
    public class TourPlanTests
    {
        /// <summary>
        /// Injected by xUnit for the "service" collection; each test builds its own employees and
        /// data.
        /// </summary>
        readonly ServiceFixture service;

        public TourPlanTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>A signed-in employee, in a headquarters of its own unless given one.</summary>
        JObject Employee(string designation, long parentId = 0, long hq = 0)
        {
            // A BM under an RM is given Hq(rm), so both share a headquarters. The parent searches
            // and stockist lookups depend on that shared headquarters.
            if (hq == 0) hq = service.Insert("INSERT INTO HQMaster (HQName, HQCode) VALUES ('Plan HQ', 'PH')");
            return service.Sign_In_Employee(designation, parentId, hq);
        }

        /// <summary>The employee's headquarters.</summary>
        long Hq(JObject who) => Convert.ToInt64(service.Sql("SELECT HeadQuaterId FROM EmployeeMaster WHERE EmployeeId = @p0", who.Id()));

        /// <summary>
        /// The failure message carries the operation name and the whole answer, so a refused call
        /// shows its StatusMsg.
        /// </summary>
        JToken Ok(string op, JObject who, object fields)
        {
            JToken answer = service.Call(op, who, fields);
            Assert.True((string)answer["Status"] == "success", op + ": " + answer);
            return answer;
        }

        long Area(string name)
        {
            // CityId is 0. The searches only use the area by its name, through AreaName.
            return service.Insert("INSERT INTO CityAreaMaster (CityId, CityAreaName) VALUES (0, @p0)", name);
        }

        /// <summary>
        /// NULLIF stores area 0 as NULL. A null bestDay leaves BestDaytoVisit empty, and the Monday
        /// search below still finds such a retailer.
        /// </summary>
        long Retailer(JObject bm, string name, long area = 0, string bestDay = null)
        {
            return service.Insert("INSERT INTO BusinessPartnerMaster (Code, FirstName, LastName, BusinessName, CustomerTypeId, EmployeeId, CityAreaId, BestDaytoVisit, IsApproved) " +
                "VALUES (@p0, @p1, 'Shah', @p1, 1, @p2, NULLIF(@p3, 0), @p4, 1)", ServiceFixture.New_Code("BP"), name, bm.Id(), area, bestDay);
        }

        long Stockist(long hq, string name)
        {
            // The stockist is tied to a headquarters, not to an employee. It is found for anyone
            // whose headquarters matches.
            return service.Insert("INSERT INTO StockistMaster (StockistCode, StockistName, HeadQuaterId) VALUES (@p0, @p1, @p2)", ServiceFixture.New_Code("ST"), name, hq);
        }

        /// <summary>
        /// TourPlanId 0 asks for a new plan, and the lines carry only BusinessPartnerId, as the
        /// first app sends them.
        /// </summary>
        object Plan_v1(string date, params long[] retailers)
        {
            return new { TourPlanId = 0, TourPlanName = "Day", TourPlanDate = date, Remark = "", CustomerTypeId = 1, StateId = "", CityId = "", CityAreaId = "",
                PlanDetails = retailers.Select(r => new { BusinessPartnerId = r }).ToArray() };
        }

        /// <summary>
        /// The last id is sent with CustomerTypeId 2 (stockist) and the others with 1. With a
        /// single id, that id is the last and so goes as type 2.
        /// </summary>
        object Plan_v2(long id, string date, params long[] retailersThenStockist)
        {
            return new { TourPlanId = id, TourPlanName = "Day", TourPlanDate = date, TourPlanType = 0, TerritoryMarketDetailId = "", OtherFieldWorkId = "",
                PlanDetails = retailersThenStockist.Select((r, i) => new { BusinessPartnerId = r, IsApproved = 0, CustomerTypeId = i == retailersThenStockist.Length - 1 ? 2 : 1 }).ToArray() };
        }

        static long[] Ids(JToken list, string name)
        {
            // Sorting makes each comparison independent of the order the service returns rows in.
            return list.Select(x => (long)x[name]).OrderBy(x => x).ToArray();
        }

        [Fact]
        public void A_BM_saves_lists_reads_edits_and_deletes_plans_of_the_first_app()
        {
            JObject bm = Employee("BM");
            long r1 = Retailer(bm, "Asha"), r2 = Retailer(bm, "Bina"), r3 = Retailer(bm, "Chetan");
            // 16/03/2026 is a Monday, which the month listing reports as PreferredDay.
            Ok("TourPlan_Save", bm, Plan_v1("16/03/2026", r1, r2));
            Ok("TourPlan_Save", bm, Plan_v1("17/03/2026", r3));

            JToken month = Ok("TourPlan_Get_List_By_EmployeeId", bm, new { iMonth = 3, iYear = 2026 })["responseData"];
            Assert.Equal(new[] { "16/03/2026", "17/03/2026" }, month.Select(p => (string)p["TourPlanDate"]));
            Assert.Equal(new[] { 2, 1 }, month.Select(p => (int)p["BusinessPartnerCount"]));
            Assert.Equal("Monday", (string)month[0]["PreferredDay"]);
            long first = (long)month[0]["TourPlanId"];

            JToken plan = Ok("TourPlan_Get_List_By_TourPlanId", bm, new { TourPlanId = first });
            Assert.Equal(bm.Id(), (long)plan["tourData"][0]["EmployeeId"]);
            Assert.Equal(new[] { r1, r2 }, Ids(plan["tourdetailData"], "BusinessPartnerId"));

            // Saving with an existing TourPlanId replaces its lines. Afterwards only Chetan is
            // read back for that date.
            Ok("TourPlan_Save", bm, new { TourPlanId = first, TourPlanName = "Day", TourPlanDate = "16/03/2026", Remark = "", CustomerTypeId = 1, StateId = "", CityId = "", CityAreaId = "",
                PlanDetails = new[] { new { BusinessPartnerId = r3 } } });
            JToken day = Ok("TourPlan_Get_List_By_EmployeeId_N_TourPlanDate", bm, new { TourPlanDate = "16/03/2026" });
            Assert.Equal(first, (long)day["tourData"][0]["TourPlanId"]);
            Assert.Equal(new[] { r3 }, Ids(day["tourdetailData"], "BusinessPartnerId"));

            // Deleting removes the detail rows as well, which the COUNT at 270 checks.
            Ok("TourPlan_Delete_By_TourPlanId", bm, new { TourPlanId = first });
            Assert.Equal("No Records Found.", (string)service.Call("TourPlan_Get_List_By_TourPlanId", bm, new { TourPlanId = first })["StatusMsg"]);
            Assert.Equal(0L, Convert.ToInt64(service.Sql("SELECT COUNT(*) FROM TourPlanDetail WHERE TourPlanId = @p0", first)));
        }

        [Fact]
        public void A_BM_saves_a_v2_plan_with_a_stockist_is_notified_lists_it_resubmits_it_when_rejected_and_deletes_it()
        {
            JObject rm = Employee("RM");
            // The BM is signed in under the RM with the RM's headquarters, so the save notifies
            // the RM and the stockist is in the BM's headquarters.
            JObject bm = Employee("BM", rm.Id(), Hq(rm));
            long r1 = Retailer(bm, "Dev"), r2 = Retailer(bm, "Esha"), s1 = Stockist(Hq(bm), "Stock One");
            Ok("TourPlan_Save_v2", bm, Plan_v2(0, "13/04/2026", r1, s1));
            // The single notification sent by the BM has the RM as receiver.
            Assert.Equal(rm.Id(), Convert.ToInt64(service.Sql("SELECT ReceiverEmployeeId FROM Notification WHERE SenderEmployeeId = @p0", bm.Id())));

            JToken month = Ok("TourPlan_Get_List_By_EmployeeId_v2", bm, new { iMonth = 4, iYear = 2026 })["responseData"];
            long id = (long)month.Single()["TourPlanId"];
            // TourPlanType 0 is listed as "Field Work", and the stockist line counts among the
            // partners, giving 2.
            Assert.Equal("Field Work", (string)month[0]["TourPlanType"]);
            Assert.Equal(2, (int)month[0]["BusinessPartnerCount"]);

            JToken plan = Ok("TourPlan_Get_List_By_TourPlanId_v2", bm, new { TourPlanId = id });
            Assert.Equal("13/04/2026", (string)plan["tourData"][0]["TourPlanDate"]);
            // The stockist line is flagged IsStockist, and its FirstName holds the stockist's
            // name.
            JToken stockistLine = plan["tourdetailData"].Single(l => (bool)l["IsStockist"]);
            Assert.Equal(s1, (long)stockistLine["BusinessPartnerId"]);
            Assert.Equal("Stock One", (string)stockistLine["FirstName"]);

            // Resaving with the plan id swaps the first retailer for another, so the day then
            // holds s1 and r2.
            Ok("TourPlan_Save_v2", bm, Plan_v2(id, "13/04/2026", r2, s1));
            JToken day = Ok("TourPlan_Get_List_By_EmployeeId_N_TourPlanDate_v2", bm, new { TourPlanDate = "13/04/2026" });
            Assert.Equal(new[] { s1, r2 }.OrderBy(x => x), Ids(day["tourdetailData"], "BusinessPartnerId"));
            Assert.Equal(0, (int)day["IsClaim"]);

            // A rejection is simulated by writing IsApproved 2 and a remark straight into
            // TourPlanEmployee.
            service.Sql("UPDATE TourPlanEmployee SET IsApproved = 2, Remark = 'Too far' WHERE TourPlanId = @p0", id);
            // Resubmitting sets the status back to pending (0), while the rejection remark is
            // kept, as 301–302 check.
            Ok("TourPlan_Save_Update_Pending_Status_From_Rejected", bm, new { TourPlanId = id });
            JToken again = Ok("TourPlan_Get_List_By_EmployeeId_v2", bm, new { iMonth = 4, iYear = 2026 })["responseData"][0];
            Assert.Equal(0, (int)again["IsApproved"]);
            Assert.Equal("Too far", (string)again["Remark"]);

            Ok("TourPlan_Delete_By_TourPlanId_v2", bm, new { TourPlanId = id });
            Assert.Equal("No Records Found.", (string)service.Call("TourPlan_Get_List_By_EmployeeId_v2", bm, new { iMonth = 4, iYear = 2026 })["StatusMsg"]);
        }

        [Fact]
        public void A_second_plan_for_the_same_date_is_refused_and_the_week_of_month_is_stored()
        {
            JObject bm = Employee("BM");
            long r1 = Retailer(bm, "Farah");
            Ok("TourPlan_Save", bm, Plan_v1("21/04/2026", r1));
            // A second v1 plan on a date already planned is refused with this message.
            // CheckDuplicate answers "failure" in StatusMsg for a taken date and succeeds for a
            // free one.
            Assert.Equal("TourPlan detail already exists", (string)service.Call("TourPlan_Save", bm, Plan_v1("21/04/2026", r1))["StatusMsg"]);
            Assert.Equal("failure", (string)service.Call("TourPlan_CheckDuplicate_By_Date", bm, new { TourPlanId = 0, TourPlanName = "x", TourPlanDate = "21/04/2026" })["StatusMsg"]);
            Ok("TourPlan_CheckDuplicate_By_Date", bm, new { TourPlanId = 0, TourPlanName = "x", TourPlanDate = "22/04/2026" });

            Ok("TourPlan_Save_v2", bm, Plan_v2(0, "01/05/2026", r1));
            // The v2 save refuses 21/04, a date held by a v1 plan, so both forms share one date
            // check.
            Assert.Equal("TourPlan detail already exists", (string)service.Call("TourPlan_Save_v2", bm, Plan_v2(0, "21/04/2026", r1))["StatusMsg"]);
            Assert.Equal("failure", (string)service.Call("TourPlan_CheckDuplicate_By_Date_v2", bm, new { TourPlanId = 0, TourPlanName = "x", TourPlanDate = "01/05/2026" })["StatusMsg"]);
            // The v2 plan is found through the TourPlanEmployee row that links it to the BM.
            long v2 = Convert.ToInt64(service.Sql("SELECT TourPlanId FROM TourPlanEmployee WHERE EmployeeId = @p0", bm.Id()));
            // Passing the plan's own id lets its own date pass the check.
            Ok("TourPlan_CheckDuplicate_By_Date_v2", bm, new { TourPlanId = v2, TourPlanName = "x", TourPlanDate = "01/05/2026" });

            // GetWeekOfMonth: 21 April 2026 (the 1st is a Wednesday) is in week 4, 1 May 2026 in week 1.
            Assert.Equal(4, Convert.ToInt32(service.Sql("SELECT WeekOfMonth FROM TourPlan WHERE EmployeeId = @p0 AND TourPlanDate = '2026-04-21'", bm.Id())));
            Assert.Equal(1, Convert.ToInt32(service.Sql("SELECT WeekOfMonth FROM TourPlan WHERE TourPlanId = @p0", v2)));
        }

        [Fact]
        public void Deviations_and_retailers_added_during_a_field_visit_are_saved()
        {
            JObject rm = Employee("RM");
            JObject bm = Employee("BM", rm.Id(), Hq(rm));
            long r1 = Retailer(bm, "Gita"), r2 = Retailer(bm, "Hari"), r3 = Retailer(bm, "Ila");
            Ok("TourPlan_Save", bm, Plan_v1("20/04/2026", r1, r2));
            long plan = Convert.ToInt64(service.Sql("SELECT TourPlanId FROM TourPlan WHERE EmployeeId = @p0", bm.Id()));
            long[] lines = Ids(Ok("TourPlan_Get_List_By_TourPlanId", bm, new { TourPlanId = plan })["tourdetailData"], "TourPlanDetailId");
            // Two deviations to the same date are gathered into one plan for 22/04, whose Remark
            // reads "Deviation Executed".
            Ok("TourPlan_Save_4_Deviation", bm, new { TourPlanDate = "22/04/2026", TourPlanDetailId = lines[0] });
            Ok("TourPlan_Save_4_Deviation", bm, new { TourPlanDate = "22/04/2026", TourPlanDetailId = lines[1] });
            JToken deviation = Ok("TourPlan_Get_List_By_EmployeeId_N_TourPlanDate", bm, new { TourPlanDate = "22/04/2026" });
            Assert.Equal("Deviation Executed", (string)deviation["tourData"][0]["Remark"]);
            Assert.Equal(new[] { r1, r2 }, Ids(deviation["tourdetailData"], "BusinessPartnerId"));

            // The field-visit save adds r3 to the existing plan. The existing-partner save then
            // sends r1, which is already present.
            Ok("TourPlan_Save_From_FieldVisit", bm, new { TourPlanId = plan, TourPlanName = "Day", TourPlanDate = "20/04/2026", PlanDetails = new[] { new { BusinessPartnerId = r3 } } });
            Ok("TourPlan_Save_Existing_BusinessPartner_List_From_FieldVisit", bm, new { TourPlanId = plan, PlanDetails = new[] { new { BusinessPartnerId = r1 } } });
            // Exactly r1, r2 and r3 remain. r1 is not added a second time, and r2 is still there,
            // so a deviation leaves its source line in place.
            Assert.Equal(new[] { r1, r2, r3 }, Ids(Ok("TourPlan_Get_List_By_TourPlanId", bm, new { TourPlanId = plan })["tourdetailData"], "BusinessPartnerId"));

            // v2: the RM shares the BM's plan, so a retailer the BM adds during the visit is approved for the RM too.
            long s1 = Stockist(Hq(bm), "Stock Two");
            Ok("TourPlan_Save_v2", bm, Plan_v2(0, "04/05/2026", r1, s1));
            long v2 = Convert.ToInt64(service.Sql("SELECT TourPlanId FROM TourPlanEmployee WHERE EmployeeId = @p0", bm.Id()));
            // The RM is linked to the BM's v2 plan as approved, by a direct insert.
            service.Sql("INSERT INTO TourPlanEmployee (TourPlanId, EmployeeId, IsApproved) VALUES (@p0, @p1, 1)", v2, rm.Id());
            long stockistLine = Convert.ToInt64(service.Sql("SELECT TourPlanDetailId FROM TourPlanDetail WHERE TourPlanId = @p0 AND IsStockist = 1", v2));
            // Moving the stockist line to 05/05 gives that day a plan with one line, still of
            // customer type 2.
            Ok("TourPlan_Save_4_Deviation_v2", bm, new { TourPlanDate = "05/05/2026", TourPlanDetailId = stockistLine });
            JToken moved = Ok("TourPlan_Get_List_By_EmployeeId_N_TourPlanDate_v2", bm, new { TourPlanDate = "05/05/2026" })["tourdetailData"].Single();
            Assert.Equal(s1, (long)moved["BusinessPartnerId"]);
            Assert.Equal(2, (int)moved["CustomerType"]);
            // 5 May 2026 (the 1st is a Friday) is in week 2.
            Assert.Equal(2, Convert.ToInt32(service.Sql("SELECT WeekOfMonth FROM TourPlan WHERE TourPlanDate = '2026-05-05' AND TourPlanId IN (SELECT TourPlanId FROM TourPlanEmployee WHERE EmployeeId = @p0)", bm.Id())));

            Ok("TourPlan_Save_From_FieldVisit_v2", bm, new { TourPlanId = v2, TourPlanName = "Day", TourPlanDate = "04/05/2026", PlanDetails = new[] { new { BusinessPartnerId = r2 } } });
            // Here the line carries IsApproved and CustomerTypeId, as the v2 existing-partner save
            // reads them.
            Ok("TourPlan_Save_Existing_BusinessPartner_List_From_FieldVisit_v2", bm, new { TourPlanId = v2, PlanDetails = new[] { new { BusinessPartnerId = r3, IsApproved = 1, CustomerTypeId = 1 } } });
            // s1 is still in the 04/05 plan after its deviation.
            Assert.Equal(new[] { r1, r2, r3, s1 }.OrderBy(x => x), Ids(Ok("TourPlan_Get_List_By_TourPlanId_v2", bm, new { TourPlanId = v2 })["tourdetailData"], "BusinessPartnerId"));
            // The retailer the BM added has an approved TourPlanDetailEmployee row for the RM too.
            Assert.Equal(1L, Convert.ToInt64(service.Sql("SELECT de.IsApproved FROM TourPlanDetailEmployee de JOIN TourPlanDetail d ON d.TourPlanDetailId = de.TourPlanDetailId " +
                "WHERE d.TourPlanId = @p0 AND d.BusinessPartnerId = @p1 AND de.EmployeeId = @p2", v2, r3, rm.Id())));
        }

        [Fact]
        public void The_searches_give_the_retailers_and_stockists_of_the_employee_and_of_the_team()
        {
            JObject rm = Employee("RM");
            // Two BMs under one RM share the RM's headquarters, so the parent and headquarters
            // searches cover both.
            JObject bm = Employee("BM", rm.Id(), Hq(rm)), bm2 = Employee("BM", rm.Id(), Hq(rm));
            // Area names are fresh codes, so an AreaName filter matches only these tests' areas.
            string areaA = ServiceFixture.New_Code("AREA"), areaB = ServiceFixture.New_Code("AREA");
            long a = Area(areaA), b = Area(areaB);
            // Monday and Tuesday retailers have a best day; Kiran has none. Mona belongs to the
            // second BM, in area B.
            long monday = Retailer(bm, "Jai", a, "Monday"), any = Retailer(bm, "Kiran", a), tuesday = Retailer(bm, "Lata", b, "Tuesday"), other = Retailer(bm2, "Mona", b);
            long stockist = Stockist(Hq(bm), "Stock Three");
            // The beat holds only the Tuesday retailer, which the type 2 search with this
            // TerritoryMarketDetailId returns.
            long beat = service.Insert("INSERT INTO TerritoryMarketDetail (EmployeeId, TerritoryMarketName, Isapproved) VALUES (@p0, 'Beat', 1)", bm.Id());
            service.Sql("INSERT INTO TerritoryMarketBusinessPartner (TerritoryMarketDetailId, BusinessPartnerId, CustomerTypeId) VALUES (@p0, @p1, 1)", beat, tuesday);

            Func<string, JObject, object, long[]> found = (op, who, fields) => Ids(Ok(op, who, fields)["responseData"], "BusinessPartnerId");
            // A Monday search returns the Monday retailer and the one with no best day, never the
            // Tuesday one or another BM's.
            Assert.Equal(new[] { monday, any }, found("TourPlan_Search_BusinessPartner", bm, new { CustomerTypeId = 1, DayOfWeek = "Monday" }));
            Assert.Equal(new[] { stockist }, found("TourPlan_Search_BusinessPartner", bm, new { CustomerTypeId = 2, DayOfWeek = "Monday" }));
            Assert.Equal(new[] { tuesday }, found("TourPlan_Search_BusinessPartner_Advanced", bm, new { CustomerTypeId = 0, DayOfWeek = "", TourPlanType = 2, TerritoryMarketDetailId = beat }));
            // TourPlanType 3 filters by AreaName. Area A holds Jai and Kiran.
            Assert.Equal(new[] { monday, any }, found("TourPlan_Search_BusinessPartner_Advanced", bm, new { CustomerTypeId = 0, DayOfWeek = "", TourPlanType = 3, TerritoryMarketDetailId = 0, AreaName = areaA }));
            // An empty AreaName does not filter, so the Tuesday search returns Kiran (no best day)
            // and Lata.
            Assert.Equal(new[] { any, tuesday }, found("TourPlan_Search_BusinessPartner_v2", bm, new { CustomerTypeId = 0, DayOfWeek = "Tuesday", AreaName = "" }));
            // The parent search by area B spans both BMs, giving Lata and Mona.
            Assert.Equal(new[] { tuesday, other }, found("TourPlan_Search_BusinessPartner_By_Parent", rm, new { CustomerTypeId = 0, DayOfWeek = "", AreaName = areaB }));
            // With an empty area, the headquarters search returns all four retailers.
            Assert.Equal(new[] { monday, any, tuesday, other }, found("TourPlan_Search_BusinessPartner_By_Parent_HeadQuater", rm, new { CustomerTypeId = 0, DayOfWeek = "", AreaName = "" }));
            Assert.Equal(new[] { stockist }, found("TourPlan_Search_BusinessPartner_By_Parent", rm, new { CustomerTypeId = 2, DayOfWeek = "", AreaName = "" }));

            Ok("TourPlan_Save_v2", bm, Plan_v2(0, "12/05/2026", tuesday, stockist));
            // Unlike the RMZM save, BMEmployeeIds is plain comma-separated here. The response
            // lists the matches and, in BusinessParterSavedList, the partners already saved for
            // that date.
            JToken found4RMZM = Ok("TourPlan_Search_BusinessPartner_4_RMZM", rm, new { CustomerTypeId = 0, DayOfWeek = "", TourPlanType = 3, TerritoryMarketDetailId = 0,
                BMEmployeeIds = bm.Id() + "," + bm2.Id(), TourPlanDate = "12/05/2026", AreaName = areaB }), rmzm = found4RMZM["responseData"];
            Assert.Equal(new[] { tuesday, other }, Ids(rmzm, "BusinessPartnerId"));
            Assert.Equal("Lata", (string)found4RMZM["BusinessParterSavedList"].Single(x => (long)x["BusinessPartnerId"] == tuesday)["BusinessName"]);
            // Each match carries the BM it belongs to, so Mona carries the second BM's id.
            Assert.Equal(bm2.Id(), (long)rmzm.Single(x => (long)x["BusinessPartnerId"] == other)["EmployeeId"]);
            // The stockist appears twice, matching the two BMs in BMEmployeeIds who share its
            // headquarters.
            Assert.Equal(2, Ok("TourPlan_Search_BusinessPartner_4_RMZM", rm, new { CustomerTypeId = 2, DayOfWeek = "", TourPlanType = 0, TerritoryMarketDetailId = 0,
                BMEmployeeIds = bm.Id() + "," + bm2.Id(), TourPlanDate = "" })["responseData"].Count(x => (long)x["BusinessPartnerId"] == stockist));
        }

        [Fact]
        public void A_v2_plan_waits_for_an_old_expense_claim_and_a_day_of_other_work_shows_no_visits()
        {
            JObject bm = Employee("BM");
            long r1 = Retailer(bm, "Nita");
            // An old plan from ten days ago with a finished meeting and no claimed expense blocks
            // the next v2 save.
            long old = service.Insert("INSERT INTO TourPlan (EmployeeId, TourPlanName, TourPlanDate) VALUES (@p0, 'Old', CURDATE() - INTERVAL 10 DAY)", bm.Id());
            service.Sql("INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, IsMeetingFinished) VALUES (@p0, @p1, 1)", old, r1);
            string msg = (string)service.Call("TourPlan_Save_v2", bm, Plan_v2(0, "11/05/2026", r1))["StatusMsg"];
            // The date is built from DateTime.Today while the row uses CURDATE(). Both clocks must
            // agree on the date, and the message shows it as dd-MM-yyyy.
            Assert.Equal("Please claim expense for " + DateTime.Today.AddDays(-10).ToString("dd-MM-yyyy") + " in order to start today meeting", msg);
            // A claimed expense for the old plan lifts the block, so the save below succeeds.
            service.Sql("INSERT INTO TourPlanExpense (TourPlanId, EmployeeId, IsClaimed) VALUES (@p0, @p1, 1)", old, bm.Id());

            long work = service.Insert("INSERT INTO OtherFieldWork (OtherFieldWorkName) VALUES (@p0)", ServiceFixture.New_Code("WORK"));
            // TourPlanType 1 names an OtherFieldWork and carries one placeholder line with
            // BusinessPartnerId 0.
            Ok("TourPlan_Save_v2", bm, new { TourPlanId = 0, TourPlanName = "Office", TourPlanDate = "11/05/2026", TourPlanType = 1, TerritoryMarketDetailId = "", OtherFieldWorkId = work,
                PlanDetails = new[] { new { BusinessPartnerId = 0, IsApproved = 0, CustomerTypeId = 1 } } });
            string name = (string)service.Sql("SELECT OtherFieldWorkName FROM OtherFieldWork WHERE OtherFieldWorkId = @p0", work);
            // Reading that day returns the work's name in StatusMsg, and the month listing shows
            // the type as "Other Work (name)".
            Assert.Equal(name, (string)service.Call("TourPlan_Get_List_By_EmployeeId_N_TourPlanDate_v2", bm, new { TourPlanDate = "11/05/2026" })["StatusMsg"]);
            Assert.Equal("Other Work (" + name + ")", (string)Ok("TourPlan_Get_List_By_EmployeeId_v2", bm, new { iMonth = 5, iYear = 2026 })["responseData"][0]["TourPlanType"]);
        }

        [Fact]
        public void A_missing_field_gets_the_operations_error()
        {
            JObject bm = Employee("BM");
            // Each operation names the first required field it lacks, as "<field> Missing".
            Assert.Equal("TourPlanDate Missing", (string)service.Call("TourPlan_Save", bm, new { TourPlanId = 0, TourPlanName = "x", PlanDetails = new[] { new { BusinessPartnerId = 1 } } })["StatusMsg"]);
            Assert.Equal("TourPlanType Missing", (string)service.Call("TourPlan_Save_v2", bm, new { TourPlanId = 0, TourPlanName = "x", TourPlanDate = "01/05/2026", PlanDetails = new[] { new { BusinessPartnerId = 1 } } })["StatusMsg"]);
            Assert.Equal("iYear Missing", (string)service.Call("TourPlan_Get_List_By_EmployeeId_v2", bm, new { iMonth = 5 })["StatusMsg"]);
            Assert.Equal("TourPlanId Missing", (string)service.Call("TourPlan_Save_Update_Pending_Status_From_Rejected", bm, new { })["StatusMsg"]);
            Assert.Equal("TourPlanDetailId Missing", (string)service.Call("TourPlan_Save_4_Deviation_v2", bm, new { TourPlanDate = "01/05/2026" })["StatusMsg"]);
            // A PlanDetails entry without BusinessPartnerId gets its own detail-level message.
            Assert.Equal("BusinessPartnerId Missing in Tour Plan Details", (string)service.Call("TourPlan_Save_Existing_BusinessPartner_List_From_FieldVisit", bm, new { TourPlanId = 1, PlanDetails = new[] { new { Id = 1 } } })["StatusMsg"]);
            // The RMZM search requires BMEmployeeIds. Its message asks for 0 when no BM applies.
            Assert.Equal("BMEmployeeIds Missing. Pass 0 if not applicable", (string)service.Call("TourPlan_Search_BusinessPartner_4_RMZM", bm, new { CustomerTypeId = 0, DayOfWeek = "", TourPlanType = 0, TerritoryMarketDetailId = 0 })["StatusMsg"]);
            Assert.Equal("AreaName Missing", (string)service.Call("TourPlan_Search_BusinessPartner_By_Parent_HeadQuater", bm, new { CustomerTypeId = 0, DayOfWeek = "" })["StatusMsg"]);
        }
    }
}
