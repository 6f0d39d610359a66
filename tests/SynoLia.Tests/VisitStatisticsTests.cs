/*
 * Exercises the visit-statistics operations against the database. Each test builds a team of NSM >
 * ZM > RM > two BMs in a state of its own and seeds tour plans, joined lines, orders, leave and
 * holidays through SQL. It then calls the operations as different members and compares the rows
 * returned. Team must run before Plan, Join or Order, since they read the employee fields and
 * State that it sets. Rows and Row check the status and pick one employee's row, and Figures
 * flattens that row so a whole day compares in one assertion.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace SynoLia.Tests
{
    /// <summary>The day, five-day, ten-day and month statistics of a team, the BM statistics and calls.</summary>
    [Collection("service")]
    public class VisitStatisticsTests
    {
        /// <summary>
        /// Shared service fixture; every call and SQL statement in these tests goes through it.
        /// </summary>
        readonly ServiceFixture service;

        public VisitStatisticsTests(ServiceFixture service)
        {
            this.service = service;
        }

        /// <summary>
        /// Set by Team and read by every helper and assertion afterwards; they stay null until Team
        /// runs.
        /// </summary>
        JObject Nsm, Zm, Rm, Bm1, Bm2;
        /// <summary>
        /// Key of the state inserted by Team; Sign_In copies it onto each employee so holidays of
        /// this state apply to the whole team.
        /// </summary>
        long State;

        /// <summary>A team NSM > ZM > RM > two BMs, signed in, in a state of its own.</summary>
        void Team()
        {
            // The state is inserted first because each Sign_In below writes State into the new
            // employee's StateId.
            State = service.Insert("INSERT INTO StateMaster (StateName) VALUES ('Stat state')");
            // The NSM gets parent 0 and each later member is signed in under the one before, while
            // both BMs report to the same RM.
            Nsm = Sign_In("NSM", 0);
            Zm = Sign_In("ZM", Nsm.Id());
            Rm = Sign_In("RM", Zm.Id());
            Bm1 = Sign_In("BM", Rm.Id());
            Bm2 = Sign_In("BM", Rm.Id());
        }

        /// <summary>A signed-in employee in the team's state.</summary>
        JObject Sign_In(string designation, long parentId)
        {
            JObject employee = service.Sign_In_Employee(designation, parentId);
            // Moves the employee into State after sign-in, so holiday rows keyed on State reach
            // the whole team.
            service.Sql("UPDATE EmployeeMaster SET StateId = @p0 WHERE EmployeeId = @p1", State, employee.Id());
            return employee;
        }

        /// <summary>A plan of the BM on the day with that many lines, the first ones visited (meeting finished); gives the first line.</summary>
        long Plan(JObject bm, DateTime day, int lines, int visited)
        {
            // The value Insert gives back is used as the plan key for its lines.
            long plan = service.Insert("INSERT INTO TourPlan (EmployeeId, TourPlanName, TourPlanDate) VALUES (@p0, 'Stat', @p1)", bm.Id(), day);
            long first = 0;
            for (int i = 0; i < lines; i++)
            {
                long line = service.Insert("INSERT INTO TourPlanDetail (TourPlanId, BusinessPartnerId, VisitStatus, IsMeetingFinished) VALUES (@p0, 0, @p1, @p1 > 0)",
                    plan, i < visited ? 4 : 0);
                // Keeps only the first inserted line, which is a visited one whenever visited is
                // above zero, so Join puts managers on a visited line.
                if (first == 0) first = line;
            }
            return first;
        }

        /// <summary>The manager joins the BM's line (joint field work).</summary>
        void Join(JObject manager, long line) =>
            service.Sql("INSERT INTO TourPlanDetailEmployee (TourPlanDetailId, TourPlanId, EmployeeId, IsApproved) " +
                        "SELECT TourPlanDetailId, TourPlanId, @p0, 1 FROM TourPlanDetail WHERE TourPlanDetailId = @p1", manager.Id(), line);

        /// <summary>
        /// CreatedDateTime is set at 10:00 of the given day, so the order falls within that day for
        /// the daily and monthly sums.
        /// </summary>
        void Order(JObject bm, DateTime day, decimal amount) =>
            service.Sql("INSERT INTO Orders (OrderNo, EmployeeId, TotalAmount, OrderViaEmployee, CreatedDateTime) VALUES (@p0, @p1, @p2, 1, @p3)",
                ServiceFixture.New_Code("ST"), bm.Id(), amount, day.AddHours(10));

        static JToken[] Rows(JToken answer)
        {
            // Fails the test at once on any status other than success, so Row never searches an
            // error answer.
            Assert.Equal("success", (string)answer["Status"]);
            return answer["responseData"].ToArray();
        }

        /// <summary>
        /// Single throws when the employee has no row or more than one, so each lookup also checks
        /// that the employee appears exactly once.
        /// </summary>
        static JToken Row(JToken answer, JObject of) => Rows(answer).Single(r => (string)r["EmployeeId"] == of.Id().ToString());

        /// <summary>Lines / visited lines / orders / order value / attendance.</summary>
        static string Figures(JToken row) => $"{row["TotalBP"]}/{row["VisitBP"]}/{row["OrderCnt"]}/{row["OrderValue"]}/{row["Attendance"]}";

        [Fact]
        public void Managers_see_the_days_visits_orders_and_attendance_of_the_team()
        {
            Team();
            // The helpers store today's date, so the five-day and ten-day windows below are
            // relative to the day the test runs.
            DateTime today = DateTime.Today;
            // BM1 gets 3 lines with 2 visited, and BM2 gets 1 line with none visited.
            long line = Plan(Bm1, today, 3, 2);
            Plan(Bm2, today, 1, 0);
            // The RM and ZM both join BM1's first line, which was visited, so each of them has
            // exactly one line and one visit.
            Join(Rm, line);
            Join(Zm, line);
            // One order of 1500 for BM1 today gives BM1 the figures 3/2/1/1500.00/P. BM2 has a
            // line but no visit or order and shows 1/0/0/0.00/A.
            Order(Bm1, today, 1500);

            // The same BM figures must come back whether the RM, the ZM or the NSM asks.
            foreach (var (operation, by) in new[] { ("Get_1_Days_TourVisit_Statistics_4_RM", Rm), ("Get_1_Days_TourVisit_Statistics_By_ZM_4_BM", Zm),
                                                    ("Get_1_Days_TourVisit_Statistics_By_NSM_4_BM", Nsm) })
            {
                JToken answer = service.Call(operation, by);
                Assert.Equal("3/2/1/1500.00/P", Figures(Row(answer, Bm1)));
                Assert.Equal("1/0/0/0.00/A", Figures(Row(answer, Bm2)));
            }
            // The RM's own day is the one joined line: 1 line, 1 visit, no order, present.
            Assert.Equal("1/1/0/0.00/P", Figures(Row(service.Call("Get_1_Days_TourVisit_Statistics_By_ZM_4_RM", Zm), Rm)));
            Assert.Equal("1/1/0/0.00/P", Figures(Row(service.Call("Get_1_Days_TourVisit_Statistics_By_NSM_4_ZM_Wise_RM", Nsm, new { ZMEmployeeId = Zm.Id() }), Rm)));

            // Five days (two back, two ahead), the ZM's seen by the NSM and the RM's own; ten days of a BM, today the last.
            bool sunday = today.DayOfWeek == DayOfWeek.Sunday;
            JToken[] zmDays = Rows(service.Call("Get_5_Days_TourVisit_Statistics_By_NSM_4_ZM", Nsm, new { ZMEmployeeId = Zm.Id() }));
            // Range(-2, 5) yields offsets -2 to 2, so the rows are expected for the day numbers
            // two days back to two days ahead, with today at index 2.
            Assert.Equal(Enumerable.Range(-2, 5).Select(d => today.AddDays(d).Day.ToString()), zmDays.Select(r => (string)r["sDay"]));
            // The NSM's view of the ZM's days is expected to show today as present with its one
            // line even on a Sunday.
            Assert.Equal("1/1/0/0.00/P", Figures(zmDays[2]));
            JToken[] rmDays = Rows(service.Call("Get_5_Days_TourVisit_Statistics_4_RM", Rm));
            Assert.Equal(5, rmDays.Length);
            // The RM's own five-day view is expected to report a Sunday as week off with all
            // counts 0, unformatted.
            Assert.Equal(sunday ? "0/0/0/0/WO" : "1/1/0/0.00/P", Figures(rmDays[2]));
            // The null request and the service name "visit" pick the overload used for the ten-day
            // call.
            JToken[] bmDays = Rows(service.Call("Get_10_Days_TourVisit_Statistics", Bm1, null, "visit"));
            Assert.Equal(Enumerable.Range(-9, 10).Select(d => today.AddDays(d).Day.ToString()), bmDays.Select(r => (string)r["sDay"]));
            // Offsets -9 to 0 place today at index 9. Its counts stay 3/2/1/1500.00 while the
            // attendance turns to WO on a Sunday.
            Assert.Equal(sunday ? "3/2/1/1500.00/WO" : "3/2/1/1500.00/P", Figures(bmDays[9]));
        }

        [Fact]
        public void Team_views_take_each_members_own_holidays_and_every_day_of_a_leave()
        {
            Team();
            // A second RM under the same ZM gives the ZM's RM view one member on holiday and one
            // on leave.
            JObject rm2 = Sign_In("RM", Zm.Id());
            long away = service.Insert("INSERT INTO StateMaster (StateName) VALUES ('Stat other state')");
            // BM1 and the second RM move to another state, so only they get that state's holiday
            // today; the rest of the team stays in State.
            service.Sql("UPDATE EmployeeMaster SET StateId = @p0 WHERE EmployeeId IN (@p1, @p2)", away, Bm1.Id(), rm2.Id());
            service.Sql("INSERT INTO HolidayMaster (HolidayName, HolidayDate, StateId) VALUES ('Stat other holiday', CURDATE(), @p0)", away);
            // BM2 and the first RM are on leave from yesterday to tomorrow, so today falls inside
            // the leave rather than on its first or last day.
            service.Sql("INSERT INTO EmployeeLeave (EmployeeId, StartDate, EndDate) VALUES (@p0, CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 1 DAY), " +
                        "(@p1, CURDATE() - INTERVAL 1 DAY, CURDATE() + INTERVAL 1 DAY)", Bm2.Id(), Rm.Id());
            // A holiday that falls on a Sunday is expected to show as WO, not H.
            string holiday = DateTime.Today.DayOfWeek == DayOfWeek.Sunday ? "WO" : "H";

            foreach (var (operation, by, onHoliday, onLeave) in new[] { ("Get_1_Days_TourVisit_Statistics_4_RM", Rm, Bm1, Bm2),
                ("Get_1_Days_TourVisit_Statistics_By_ZM_4_BM", Zm, Bm1, Bm2), ("Get_1_Days_TourVisit_Statistics_By_NSM_4_BM", Nsm, Bm1, Bm2),
                ("Get_1_Days_TourVisit_Statistics_By_ZM_4_RM", Zm, rm2, Rm) })
            {
                JToken answer = service.Call(operation, by);
                // Both attendances go into one string, so one assertion checks the holiday member
                // and the leave member together.
                Assert.Equal(holiday + " L", Row(answer, onHoliday)["Attendance"] + " " + Row(answer, onLeave)["Attendance"]);
            }
            JToken rms = service.Call("Get_1_Days_TourVisit_Statistics_By_NSM_4_ZM_Wise_RM", Nsm, new { ZMEmployeeId = Zm.Id() });
            Assert.Equal(holiday + " L", Row(rms, rm2)["Attendance"] + " " + Row(rms, Rm)["Attendance"]);
        }

        /// <summary>June 2025: Sundays 1, 8, 15, 22, 29. BM1 visits on the 3rd with the RM (2 lines, 1 visited, an
        /// order of 700); BM1 and the RM are on leave on the 4th; the 5th is a holiday of their state.</summary>
        void June()
        {
            // June 1, 2025 is a Sunday, so June 3 is a Tuesday and its line and order counts are
            // not hidden by a week-off.
            Team();
            DateTime june3 = new DateTime(2025, 6, 3);
            // BM1 has 2 lines on June 3 with 1 visited, and the RM joins the visited first line.
            Join(Rm, Plan(Bm1, june3, 2, 1));
            Order(Bm1, june3, 700);
            // Two shops are assigned to BM1, both through @p1; the Get_BM_Statictics test expects
            // TotalBusinessPartners of 2.
            service.Sql("INSERT INTO BusinessPartnerMaster (Code, BusinessName, CustomerTypeId, EmployeeId) VALUES (@p0, 'Stat shop', 1, @p1), (@p2, 'Stat shop', 1, @p1)",
                ServiceFixture.New_Code("SP"), Bm1.Id(), ServiceFixture.New_Code("SP"));
            // The single-day leave on June 4 covers BM1 and the RM only.
            service.Sql("INSERT INTO EmployeeLeave (EmployeeId, StartDate, EndDate) VALUES (@p0, '2025-06-04', '2025-06-04'), (@p1, '2025-06-04', '2025-06-04')", Bm1.Id(), Rm.Id());
            service.Sql("INSERT INTO HolidayMaster (HolidayName, HolidayDate, StateId) VALUES ('Stat holiday', '2025-06-05', @p0)", State);
        }

        /// <summary>The first five days (status, and lines/visits of the 3rd) and the month's totals.</summary>
        static void Month(JToken[] days, JToken totals, string lines, string visits)
        {
            // June has 30 days, one row each.
            Assert.Equal(30, days.Length);
            // Days 1 to 5 read: Sunday, no plan (absent), the visit on the 3rd, leave on the 4th,
            // and the state holiday on the 5th.
            Assert.Equal("WO A P L H", string.Join(" ", days.Take(5).Select(d => (string)d["Attendance"])));
            // Maps the remaining Sundays to zero-based rows: the 8th is days[7], and so on.
            Assert.Equal(new[] { "WO", "WO", "WO", "WO" }, new[] { 8, 15, 22, 29 }.Select(d => (string)days[d - 1]["Attendance"]));
            // days[2] is June 3, where BM1 has 2 lines and 1 visit and the RM has 1 joined line
            // and 1 visit.
            Assert.Equal(lines + "/" + visits, days[2]["TotalBP"] + "/" + days[2]["VisitBP"]);
            // The totals add up to 30: 5 Sundays, 1 present, 1 leave and 1 holiday leave 22 absent
            // days.
            Assert.Equal("22 1 5 1 1", $"{totals["TotalAbsent"]} {totals["TotalPresent"]} {totals["TotalWeekOff"]} {totals["TotalLeave"]} {totals["TotalHoliday"]}");
        }

        [Fact]
        public void Month_reports_mark_sundays_holidays_and_leave_and_count_the_stored_visits()
        {
            June();
            // Month and Year are sent as strings.
            var month = new { Month = "6", Year = "2025" };
            JToken own = service.Call("Get_Monthwise_TourVisit_Statistics_By_BM", Bm1, month);
            Month(Rows(own), own, "2", "1");
            // The BM's own June 3 row also carries the single order of 700.
            Assert.Equal("1/700.00", Rows(own)[2]["OrderCnt"] + "/" + Rows(own)[2]["OrderValue"]);
            // The RM's own monthly report is expected to show 1 line on the 3rd, the one it
            // joined.
            JToken rmOwn = service.Call("getRMMonthly_TourVisit_Report", Rm, month);
            Month(Rows(rmOwn), rmOwn, "1", "1");

            // Team lists the employees whose months are wanted, with ids as strings, and
            // EntityType chooses BM or RM rows.
            var bms = new { Month = "6", Year = "2025", EntityType = "BM", Team = new[] { new { EmployeeId = Bm1.Id().ToString() } } };
            var rms = new { Month = "6", Year = "2025", EntityType = "RM", Team = new[] { new { EmployeeId = Rm.Id().ToString() } } };
            foreach (var (operation, by, request, of, lines) in new[] {
                ("Get_Monthwise_TourVisit_Statistics_By_RM", Rm, (object)bms, Bm1, "2"), ("Get_Monthwise_TourVisit_Statistics_By_ZM", Zm, bms, Bm1, "2"),
                ("Get_Monthwise_TourVisit_Statistics_By_NSM_4_RMBM", Nsm, bms, Bm1, "2"),
                ("Get_Monthwise_TourVisit_Statistics_By_ZMRM", Zm, rms, Rm, "1"), ("Get_Monthwise_TourVisit_Statistics_By_NSM_4_RMBM", Nsm, rms, Rm, "1") })
            {
                // Each member's row carries its days under MonthWise and its totals on the row
                // itself.
                JToken employee = Row(service.Call(operation, by, request), of);
                Month(employee["MonthWise"].ToArray(), employee, lines, "1");
            }
        }

        [Fact]
        public void Bm_statistics_and_calls_count_the_stored_visits_orders_and_retailers()
        {
            June();
            // Year and month go in iYear and iMonth, as strings.
            JToken statistics = service.Call("Get_BM_Statictics", Bm1, new { iYear = "2025", iMonth = "6" });
            Assert.Equal("success", (string)statistics["Status"]);
            // Expected values: 2 shops, 1 order, 1 visit, and 1 visit and 1 order in the month.
            Assert.Equal("2 1 1 1 1", $"{statistics["TotalBusinessPartners"]} {statistics["TotalOrders"]} {statistics["TotalVisits"]} {statistics["TotalMonthlyVisit"]} {statistics["TotalMonthlyOrders"]}");
            Assert.Equal(12, statistics["responseData"].Count());
            // The twelve rows start at January, so index 5 is June with the 700 order and index 6
            // is July with none.
            Assert.Equal("Jun 700.00", statistics["responseData"][5]["MonthName"] + " " + statistics["responseData"][5]["OrderAmount"]);
            Assert.Equal("0.00", (string)statistics["responseData"][6]["OrderAmount"]);

            JToken[] calls = Rows(service.Call("Get_BM_Calls_Statictics", Bm1, new { iYear = "2025", iMonth = "6" }));
            Assert.Equal(30, calls.Length);
            // June 3 has 2 lines for the BM: 1 meeting finished and 1 pending.
            Assert.Equal("3 2 1 1", $"{calls[2]["VisitDate"]} {calls[2]["TotalBM"]} {calls[2]["TotalMeetingFinished"]} {calls[2]["TotalMeetingPending"]}");
            Assert.Equal("0", (string)calls[3]["TotalBM"]);
            JToken[] year = Rows(service.Call("Get_BM_Calls_Statictics", Bm1, new { iYear = "2025", iMonth = "0" }));
            // With iMonth "0", one row per month is expected; June, at index 5, holds the 2 lines.
            Assert.Equal(new[] { "0", "0", "0", "0", "0", "2", "0" }, year.Take(7).Select(m => (string)m["TotalBM"]));
        }

        [Fact]
        public void A_missing_field_or_a_wrong_session_gets_the_operations_error()
        {
            JObject bm = Sign_In("BM", 0);
            // A request that carries a session but no DeviceID is rejected before the operation
            // runs.
            Assert.Equal("DeviceID Missing", (string)service.Call("Service1", "Get_1_Days_TourVisit_Statistics_4_RM", new { EmployeeId = bm.Id(), SessionID = (string)bm["SessionID"] })[0]["StatusMsg"]);
            Assert.Equal("SessionId Missing", (string)service.Call("visit", "Get_10_Days_TourVisit_Statistics", new { EmployeeId = bm.Id(), DeviceID = "D1" })[0]["StatusMsg"]);
            // An operation's own required field is checked after the session fields.
            Assert.Equal("ZMEmployeeId Missing", (string)service.Call("Get_5_Days_TourVisit_Statistics_By_NSM_4_ZM", bm)["StatusMsg"]);
            Assert.Equal("Month Missing", (string)service.Call("Get_Monthwise_TourVisit_Statistics_By_BM", bm, new { Year = "2025" })["StatusMsg"]);
            Assert.Equal("Year Missing", (string)service.Call("Get_BM_Statictics", bm, new { iMonth = "6" })["StatusMsg"]);
            // A lone BM with parent 0 has no RMs below it, so the ZM's RM view is expected to find
            // nothing.
            Assert.Equal("No Records Found.", (string)service.Call("Get_1_Days_TourVisit_Statistics_By_ZM_4_RM", bm)["StatusMsg"]);
            // The session is overwritten on the same employee, so only the session check can fail
            // the next call.
            bm["SessionID"] = "not-the-session";
            Assert.Equal("Invalid SessionId or SessionId is not valid.", (string)service.Call("getRMMonthly_TourVisit_Report", bm, new { Month = "6", Year = "2025" })["StatusMsg"]);
        }
    }
}
