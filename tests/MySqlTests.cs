/*
 * Tests for DBDOF_MySql and DBQUERYF_MySql that run against a live MySQL/MariaDB database reached
 * through MyHelper.ConnectionString. xUnit creates a new instance for each test, so the
 * constructor runs first every time: it rewrites the Def_Tables rows for mt_games and recreates
 * mt_games empty. Each test then inserts rows with Exec or Add and builds a GamePage form whose
 * control IDs match column names. It passes that form and typeof(GamePage) to the class under
 * test, then checks the table through Exec or the controls and Repeater afterwards.
 */
using System;
using System.Data;
using System.Linq;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using MySql.Data.MySqlClient;
using Utility;
using Utility.FrameW;
using Xunit;

namespace FlashV4.Tests
{
    /// <summary>
    /// DBDOF_MySql and DBQUERYF_MySql on the local MariaDB (tests/mariadb.sh, connection string MySql):
    /// a page with a form holding the controls Def_Tables names for the table mt_games.
    /// </summary>
    public class MySqlTests
    {
        /// <summary>
        /// Carries the table name mt_games on the type that every test passes as the second
        /// constructor argument.
        /// </summary>
        [Table("mt_games")]
        class GamePage : Page { }

        /// <summary>
        /// Dropping and recreating mt_games also resets auto_increment, which is why tests can
        /// address their first rows as id=1 and id=2.
        /// </summary>
        public MySqlTests()
        {
            // The old mt_games rows in Def_Tables are deleted before being inserted again, so
            // repeated test runs never pile up duplicate definitions; des and note get column
            // defaults that the insert test tells apart.
            Exec("create table if not exists Def_Tables (tblname varchar(50), Fieldname varchar(50), fieldType varchar(20), IsIdentity bool default 0, DefValue varchar(50));"
                + "delete from Def_Tables where tblname='mt_games'; drop table if exists mt_games;"
                + "create table mt_games (id int auto_increment primary key, name varchar(50), kid int, cls varchar(20), hot tinyint, dtime datetime, des varchar(50) default 'x', note varchar(50) default 'none')");
            // Each entry reads "Fieldname fieldType IsIdentity [DefValue]". For example, "kid int
            // 0 7" splits into kid, int, 0, 7, and "des varchar 0 " splits with a trailing empty
            // part, giving des an empty DefValue.
            foreach (var f in new[] { "id int 1", "name varchar 0", "kid int 0 7", "cls varchar 0", "hot int 0", "dtime datetime 0 now()", "des varchar 0 ", "note varchar 0" })
            {
                string[] p = f.Split(' ');
                // A fourth part becomes DefValue; with only three parts, as for note, DefValue is
                // stored as NULL rather than an empty string.
                Exec("insert into Def_Tables values ('mt_games', @p0, @p1, @p2, @p3)", p[0], p[1], p[2], p.Length > 3 ? p[3] : (object)DBNull.Value);
            }
        }

        static object Exec(string sql, params object[] args)
        {
            using (var conn = new MySqlConnection(MyHelper.ConnectionString))
            {
                conn.Open();
                var cmd = new MySqlCommand(sql, conn);
                for (int i = 0; i < args.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, args[i]);
                // Returns the first column of the first row, typed as the server reports it (a
                // DateTime for dtime, an int for kid), or null for statements that return no rows.
                return cmd.ExecuteScalar();
            }
        }

        /// <summary>
        /// Leaves dtime NULL and des and note at their column defaults.
        /// </summary>
        static void Add(string name, int kid, string cls = "arcade", int hot = 0)
        {
            Exec("insert into mt_games (name, kid, cls, hot) values (@p0, @p1, @p2, @p3)", name, kid, cls, hot);
        }

        // the caller's page: a form with the controls named by Def_Tables
        static HtmlForm Form(params Control[] ctrls)
        {
            // The form is placed on a GamePage so its controls sit inside a page's control tree,
            // as on a real request.
            var page = new GamePage();
            var form = new HtmlForm { ID = "form1" };
            page.Controls.Add(form);
            foreach (var c in ctrls)
                form.Controls.Add(c);
            return form;
        }

        /// <summary>
        /// The empty first item is the "nothing chosen" value that the query tests use for no
        /// filter; SelectedValue must be one of the three items.
        /// </summary>
        static DropDownList Cls(string value)
        {
            var ddl = new DropDownList { ID = "cls" };
            ddl.Items.Add("");
            ddl.Items.Add("arcade");
            ddl.Items.Add("puzzle");
            ddl.SelectedValue = value;
            return ddl;
        }

        static int[] Ids(Repeater rp)
        {
            // Reads the id of each bound row in display order; the cast assumes the Repeater was
            // bound to a DataTable's rows.
            return rp.Items.Cast<RepeaterItem>().Select(i => Convert.ToInt32(((DataRowView)i.DataItem)["id"])).ToArray();
        }

        [Fact]
        public void InsertThenRead()
        {
            // The CheckBox maps to the tinyint column hot; dtime is given as text.
            var form = Form(new TextBox { ID = "name", Text = "Tetris" }, new TextBox { ID = "kid", Text = "3" }, Cls("puzzle"),
                new CheckBox { ID = "hot", Checked = true }, new TextBox { ID = "dtime", Text = "2020-01-02 03:04:05" });
            Assert.True(new DBDOF_MySql(form, typeof(GamePage)).Insert());

            // Fresh empty controls, so any value they hold afterwards can only have come from
            // Read.
            TextBox name = new TextBox { ID = "name" }, kid = new TextBox { ID = "kid" };
            DropDownList cls = Cls("");
            CheckBox hot = new CheckBox { ID = "hot" };
            Assert.True(new DBDOF_MySql(Form(name, kid, cls, hot), typeof(GamePage)).Read("id=1"));
            // kid comes back as the text "3", and hot=1 checks the box.
            Assert.Equal(new object[] { "Tetris", "3", "puzzle", true }, new object[] { name.Text, kid.Text, cls.SelectedValue, hot.Checked });
            // dtime is checked in the table directly, since no dtime control was handed to Read.
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5), Exec("select dtime from mt_games where id=1"));
        }

        [Fact]
        public void SaveChangesOneRow()
        {
            Add("a", 1);
            Add("b", 2);
            // kid is disabled here; the result below shows row 2 keeps kid 2, so a disabled
            // control is not written.
            var form = Form(new TextBox { ID = "name", Text = "c" }, new TextBox { ID = "kid", Text = "9", Enabled = false }, Cls("puzzle"), new CheckBox { ID = "hot", Checked = true });
            Assert.True(new DBDOF_MySql(form, typeof(GamePage)).Save("id=2"));
            // Row 1 is untouched, and row 2 becomes c, keeps kid 2, gets puzzle, and the checked
            // box stores hot=1.
            Assert.Equal("a,1,arcade,0|c,2,puzzle,1", Exec("select group_concat(concat_ws(',', name, kid, cls, hot) order by id separator '|') from mt_games"));
            // An empty kid box on save writes kid's DefValue 7 from Def_Tables, not NULL.
            Assert.True(new DBDOF_MySql(Form(new TextBox { ID = "kid" }), typeof(GamePage)).Save("id=1"));
            Assert.Equal(7, Exec("select kid from mt_games where id=1"));
        }

        [Fact]
        public void Delete()
        {
            Add("a", 1);
            Add("b", 2);
            // A form with no controls is enough for Delete; only the where clause selects the row.
            Assert.True(new DBDOF_MySql(Form(), typeof(GamePage)).Delete("id=1"));
            Assert.Equal("b", Exec("select group_concat(name) from mt_games"));
        }

        [Fact]
        public void GenID()
        {
            var dof = new DBDOF_MySql(Form(), typeof(GamePage));
            // On an empty table the next id is 1.
            Assert.Equal(1, dof.GenID());
            Add("a", 1);
            Add("b", 5);
            // With ids 1 and 2 present, the result is the maximum plus one.
            Assert.Equal(3, dof.GenID());
            // Naming a column uses that column instead: the kid values are 1 and 5, giving 6.
            Assert.Equal(6, dof.GenID("kid"));
        }

        [Fact]
        public void QueryByPageWithFilters()
        {
            // Names are Alpha1..Alpha8 and Beta9, Beta10; kid is i%2, so odd ids get kid 1.
            for (int i = 1; i <= 10; i++)
                Add((i <= 8 ? "Alpha" : "Beta") + i, i % 2);
            var rp = new Repeater();
            // The name box "lph" matches inside "Alpha", and kid 1 picks odd ids, leaving ids 1,
            // 3, 5 and 7.
            var q = new DBQUERYF_MySql(Form(new TextBox { ID = "name", Text = "lph" }, new TextBox { ID = "kid", Text = "1" }, rp), typeof(GamePage));
            int pcount = -1;
            // Four matches at 3 per page give 2 pages; page 1 lists the highest ids first.
            Assert.Equal(1, q.QueryByPage(rp, 3, 1, ref pcount));
            Assert.Equal(2, pcount);
            Assert.Equal(new[] { 7, 5, 3 }, Ids(rp));
            Assert.Equal(1, q.QueryByPage(rp, 3, 2, ref pcount));
            Assert.Equal(new[] { 1 }, Ids(rp));

            pcount = -1;
            // No filter controls, but an extra where kid=0 leaves ids 2, 4, 6, 8 and 10. Five rows
            // at 2 per page make 3 pages, and the supplied order gives ascending ids.
            Assert.Equal(1, new DBQUERYF_MySql(Form(rp), typeof(GamePage)).QueryByPage(rp, 2, 1, ref pcount, "kid=0", " order by id"));
            Assert.Equal(3, pcount);
            Assert.Equal(new[] { 2, 4 }, Ids(rp));
        }

        [Fact]
        public void QueryByDropDownAndCheckBox()
        {
            Add("a", 1, "puzzle");
            Add("b", 1, "arcade");
            Add("c", 1, "puzzle", 1);
            var rp = new Repeater();
            // Row 3 is puzzle too, but the unchecked hot box still filters on hot=0, so only row 1
            // remains.
            Assert.True(new DBQUERYF_MySql(Form(Cls("puzzle"), new CheckBox { ID = "hot" }, rp), typeof(GamePage)).Query(rp));
            Assert.Equal(new[] { 1 }, Ids(rp));
            // no filter filled: every row
            Assert.True(new DBQUERYF_MySql(Form(new TextBox { ID = "name" }, Cls(""), rp), typeof(GamePage)).Query(rp));
            // An empty TextBox and the empty dropdown item add no condition.
            Assert.Equal(new[] { 1, 2, 3 }, Ids(rp));
        }

        // a datetime column is searched from its box to the box named with a 1 after it
        [Fact]
        public void QueryByDateRange()
        {
            // Three rows on consecutive days get ids 1 to 3, with the other columns left at their
            // defaults.
            foreach (string d in new[] { "2020-01-01 12:00", "2020-01-02 15:30", "2020-01-03 09:00" })
                Exec("insert into mt_games (name, dtime) values ('a', @p0)", d);
            // Builds the form from the given end controls plus a start box dtime set to
            // 2020-01-02, runs Query and returns the bound ids.
            int[] Q(params Control[] end)
            {
                var rp = new Repeater();
                Assert.True(new DBQUERYF_MySql(Form(end.Concat(new Control[] { new TextBox { ID = "dtime", Text = "2020-01-02" }, rp }).ToArray()), typeof(GamePage)).Query(rp));
                return Ids(rp);
            }
            // Row 2 at 15:30 matches although the end box holds only the date; row 3 on the 3rd is
            // past the end day.
            Assert.Equal(new[] { 2 }, Q(new TextBox { ID = "dtime1", Text = "2020-01-02" }));   // the end day counts whole
            Assert.Equal(new[] { 2, 3 }, Q(new TextBox { ID = "dtime1" }));                     // an empty end box sets no upper bound
            Assert.Equal(new[] { 2, 3 }, Q());                                                   // as does a missing one
        }

        [Fact]
        public void SelectAndScalar()
        {
            Add("a", 1);
            Add("b", 2);
            var q = new DBQUERYF_MySql(Form(), typeof(GamePage));
            // Select returns a DataTable, whose first column is read row by row.
            Assert.Equal(new object[] { "a", "b" }, q.Select("select name from mt_games order by id").Rows.Cast<DataRow>().Select(r => r[0]).ToArray());
            // count(*) comes back as a 64-bit value, hence the Convert.ToInt64 before comparing.
            Assert.Equal(2L, Convert.ToInt64(q.SelectScalar("select count(*) from mt_games")));
        }

        // empty TextBoxes: datetime takes DefValue as SQL, other columns their DefValue (kid 7, des ''), no DefValue
        // leaves the column's default; the identity column is never written
        [Fact]
        public void InsertSkipsIdentityAndUsesDefValues()
        {
            // The identity box holds 99, and every other box except name is empty.
            var form = Form(new TextBox { ID = "id", Text = "99" }, new TextBox { ID = "name", Text = "a" }, new TextBox { ID = "dtime" },
                new TextBox { ID = "kid" }, new TextBox { ID = "des" }, new TextBox { ID = "note" });
            Assert.True(new DBDOF_MySql(form, typeof(GamePage)).Insert());
            // Expected fields: id 1 not 99, name a, kid 7 from DefValue, des empty from its blank
            // DefValue, note 'none' from the column default, and 1 because dtime was set to the
            // current time within the last minute.
            Assert.Equal("1,a,7,,none,1", Exec("select concat_ws(',', id, name, kid, des, note, dtime > now() - interval 1 minute) from mt_games"));
        }
    }
}
