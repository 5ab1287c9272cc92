/*
 * Exercises each KSoConpe call the way the COM client makes it, against the server that
 * ServerFixture starts. xUnit builds that fixture once for the class and shares it across every
 * test, so all tests write to one SQLite file, and each test creates a table under a name no other
 * test uses. Every test builds its own KSoConpe, points it at the fixture address with
 * Set_Appserver, and, through Login, signs in before any other call, because the server refuses
 * calls on a session that has not signed in. Assertions check return values and then read the
 * effect back over the same connection through EjecutarSQL. Failures raised by the server are
 * expected to reach the caller as COMException.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

namespace KSoConpeBD.Tests
{
    /// <summary>
    /// Cada trabajo de KSoConpe como lo llama el cliente COM, contra el servidor de stubs/KSoConpeWCF
    /// </summary>
    public class KSoConpeTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture g_fixture;
        /// <summary>
        /// Passed by ref as OwnerData to the AS_ calls. xUnit builds a new test class instance per
        /// test, so it starts as an empty string each time.
        /// </summary>
        private object g_ownerData = "";

        public KSoConpeTests(ServerFixture fixture)
        {
            g_fixture = fixture;
        }

        /// <summary>
        /// Builds the eleven-entry login array with the user and password at indexes 4 and 5, where
        /// the server reads them. The company at index 1 is what ProgramLogin and Generic echo
        /// back.
        /// </summary>
        private static object[] DataIn(string user, string password)
        {
            return new object[] { "PRUEBA", "EMP1", "GRP1", "A", user, password, "sistema", "127.0.0.1", "PC1", "ES", "" };
        }

        /// <summary>
        /// The password is never empty, since the server answers 1 when user or password is empty.
        /// The Assert stops the test here if sign-in fails, so every caller gets a signed-in
        /// client.
        /// </summary>
        private KSoConpe Login(string user = "ana")
        {
            KSoConpe server = new KSoConpe();
            server.Set_Appserver(g_fixture.Address, ServerFixture.Service);
            Assert.Equal(0, server.ProgramLogin(DataIn(user, "secreta"), out object dataOut, out string error));
            return server;
        }

        /// <summary>
        /// Crea la tabla (id, nombre) con las filas (1, uno), (2, dos), (3, tres)
        /// </summary>
        private void CreateTable(KSoConpe server, string table)
        {
            // CREATE TABLE fails when the table already exists in the shared file, which is why
            // each test passes its own table name. The three values fill the three ? marks in
            // order.
            object parameters = new object[] { "uno", "dos", "tres" };
            server.AS_Execute(table, "CREATE TABLE " + table + " (id INTEGER PRIMARY KEY, nombre TEXT);" +
                "INSERT INTO " + table + " VALUES (1, ?), (2, ?), (3, ?)", ref parameters, ref g_ownerData);
        }

        private object[] Rows(KSoConpe server, string sql)
        {
            // The first entry is the SQL and the rest are its parameters. Asserting 0 makes a SQL
            // error fail the test here, and each returned row is itself an object array.
            Assert.Equal(0, server.EjecutarSQL(new object[] { sql }, out object dataOut, out string error));
            return (object[])dataOut;
        }

        [Fact]
        public void SetAppserver_ConnectsToTheHostGiven()
        {
            using KSoConpe server = new KSoConpe();
            // Nothing is expected to listen on port 1, so sign-in fails with a COMException.
            // Pointing the same object at the fixture afterwards must then succeed, which shows
            // Set_Appserver replaces the target.
            server.Set_Appserver("localhost:1", ServerFixture.Service);
            Assert.Throws<COMException>(() => server.ProgramLogin(DataIn("ana", "secreta"), out object dataOut, out string error));

            server.Set_Appserver(g_fixture.Address, ServerFixture.Service);
            Assert.Equal(0, server.ProgramLogin(DataIn("ana", "secreta"), out object dataOut2, out string error2));
        }

        [Fact]
        public void ProgramLogin_ReturnsTheServerCodeAndData()
        {
            using KSoConpe server = new KSoConpe();
            server.Set_Appserver(g_fixture.Address, ServerFixture.Service);

            Assert.Equal(0, server.ProgramLogin(DataIn("bea", "secreta"), out object dataOut, out string error));
            // The server answers with the user name and the company taken from index 1 of the
            // login array.
            Assert.Equal(new object[] { "bea", "EMP1" }, (object[])dataOut);
            Assert.Equal("", error);
        }

        [Fact]
        public void ProgramLogin_WithEmptyPassword_ReturnsOneAndTheReason()
        {
            using KSoConpe server = new KSoConpe();
            server.Set_Appserver(g_fixture.Address, ServerFixture.Service);

            // An empty password gives code 1 with a non-empty reason rather than an exception.
            Assert.Equal(1, server.ProgramLogin(DataIn("ana", ""), out object dataOut, out string error));
            Assert.NotEmpty(error);
        }

        [Fact]
        public void ASGetRecords_RunsTheCommandWithItsParams()
        {
            using KSoConpe server = Login();
            CreateTable(server, "registros");
            // Two values for two ? marks: id > 1 keeps rows 2 and 3, and nombre <> 'tres' drops
            // row 3, leaving only dos.
            object parameters = new object[] { 1, "tres" };

            object[] rows = (object[])server.AS_GetRecords("registros", -1, out int recsOut, 0, "SELECT nombre FROM registros WHERE id > ? AND nombre <> ?", ref parameters, ref g_ownerData);

            Assert.Equal(new object[] { new object[] { "dos" } }, rows);
            Assert.Equal(1, recsOut);
            // After the call the ref parameters are expected to come back as an empty string, not
            // as the array that was passed in.
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ASGetRecords_WrapsAValueAndTakesDBNullAsNoParams()
        {
            using KSoConpe server = Login();
            CreateTable(server, "envueltos");
            // A single long, not an array, is expected to be wrapped into a one-entry parameter
            // list, which selects id 2.
            object parameters = 2L;

            object[] rows = (object[])server.AS_GetRecords("envueltos", -1, out int recsOut, 0, "SELECT nombre FROM envueltos WHERE id = ?", ref parameters, ref g_ownerData);
            Assert.Equal(new object[] { new object[] { "dos" } }, rows);

            parameters = DBNull.Value;
            // With DBNull.Value as no parameters and null SQL, the whole table named by the
            // provider is expected to be read. Count 2 stops after two of the three rows, and
            // integer columns come back as long.
            rows = (object[])server.AS_GetRecords("envueltos", 2, out recsOut, 0, null, ref parameters, ref g_ownerData);
            Assert.Equal(new object[] { new object[] { 1L, "uno" }, new object[] { 2L, "dos" } }, rows);
            Assert.Equal(2, recsOut);
            Assert.Equal("", parameters);
        }

        [Fact]
        public void ASApplyUpdates_ReturnsDBNullAndTheErrorCount()
        {
            using KSoConpe server = Login();
            CreateTable(server, "cambios");
            // Row 4 is new and inserts, while row 1 clashes with the existing primary key 1. That
            // insert fails and counts as one error, and the other row still lands.
            object delta = new object[] { new object[] { 4, "cuatro" }, new object[] { 1, "repetido" } };

            object result = server.AS_ApplyUpdates("cambios", delta, -1, out int errorCount, ref g_ownerData);

            // The server's null result is expected to reach the caller as DBNull.Value.
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(1, errorCount);
            Assert.Equal(new object[] { "cuatro" }, Rows(server, "SELECT nombre FROM cambios WHERE id = 4")[0]);
        }

        [Fact]
        public void ASExecute_RunsTheCommandWithItsParams()
        {
            using KSoConpe server = Login();
            CreateTable(server, "ejecutar");
            // Values bind in the order of the ? marks: nombre gets DOS and id gets 2.
            object parameters = new object[] { "DOS", 2 };

            server.AS_Execute("ejecutar", "UPDATE ejecutar SET nombre = ? WHERE id = ?", ref parameters, ref g_ownerData);

            Assert.Equal(new object[] { "DOS" }, Rows(server, "SELECT nombre FROM ejecutar WHERE id = 2")[0]);
        }

        [Fact]
        public void ASDataRequest_SendsTheDataToTheProvider()
        {
            using KSoConpe server = Login();

            // The answer is expected to be the provider name followed by the data entries, as the
            // server echoes them.
            Assert.Equal(new object[] { "proveedor", "a", 7 }, server.AS_DataRequest("proveedor", new object[] { "a", 7 }));
        }

        [Fact]
        public void ASDataRequestAndGeneric_SendAnEmptyStringForDBNull()
        {
            using KSoConpe server = Login("carla");

            // DBNull.Value as the data is expected to travel as an empty string, which the server
            // echoes after the provider name. Generic likewise returns it as its first entry,
            // ahead of the session user and company.
            Assert.Equal(new object[] { "proveedor", "" }, server.AS_DataRequest("proveedor", DBNull.Value));
            Assert.Equal(0, server.Generic(DBNull.Value, out object dataOut));
            Assert.Equal(new object[] { "", "carla", "EMP1" }, (object[])dataOut);
        }

        [Fact]
        public void ASGetProviderNames_ListsTheTables()
        {
            using KSoConpe server = Login();
            CreateTable(server, "proveedores");

            // This uses Contains rather than Equal because other tests create tables in the same
            // shared database.
            Assert.Contains("proveedores", (object[])server.AS_GetProviderNames());
        }

        [Fact]
        public void ASGetParams_ListsTheProviderColumns()
        {
            using KSoConpe server = Login();
            CreateTable(server, "parametros");

            // Column names come back in table order: id, then nombre.
            Assert.Equal(new object[] { "id", "nombre" }, server.AS_GetParams("parametros", ref g_ownerData));
        }

        [Fact]
        public void ASRowRequest_InsertsUpdatesAndDeletes()
        {
            using KSoConpe server = Login();
            CreateTable(server, "filas");

            // RequestType 2 inserts, 3 updates the row matched by the first column, and 4 deletes
            // by that column. Each returns the number of rows changed, here 1.
            Assert.Equal(1, server.AS_RowRequest("filas", new object[] { 9, "nueve" }, 2, ref g_ownerData));
            Assert.Equal(1, server.AS_RowRequest("filas", new object[] { 1, "UNO" }, 3, ref g_ownerData));
            Assert.Equal(1, server.AS_RowRequest("filas", new object[] { 2 }, 4, ref g_ownerData));

            // Expected result: row 1 renamed, row 2 gone, row 3 untouched and row 9 added, read
            // back in id order.
            Assert.Equal(new object[] { new object[] { 1L, "UNO" }, new object[] { 3L, "tres" }, new object[] { 9L, "nueve" } }, Rows(server, "SELECT * FROM filas ORDER BY id"));
        }

        [Fact]
        public void Generic_ReturnsTheServerAnswer()
        {
            using KSoConpe server = Login("dario");

            // Generic is expected to return the first login entry, then the session user and
            // company.
            Assert.Equal(0, server.Generic(DataIn("dario", "secreta"), out object dataOut));
            Assert.Equal(new object[] { "PRUEBA", "dario", "EMP1" }, (object[])dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsTheServerDate()
        {
            using KSoConpe server = Login();

            // The window spans two minutes around the test's own clock, which works because the
            // server runs on the same machine.
            Assert.InRange(server.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsTheProgramExit()
        {
            using KSoConpe server = Login("elena");

            server.ActualizarSalidas("SALIDA1");

            // The exit row is stored with the signed-in user, so its user column holds the name
            // given to Login.
            Assert.Equal(new object[] { new object[] { "elena" } }, Rows(server, "SELECT usuario FROM SALIDAS WHERE programa = 'SALIDA1'"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_ReturnsAPathForEachProgram()
        {
            using KSoConpe server = Login();
            // Paths are expected to be built under the folder of the database file, then the user
            // type, the user code and the program code.
            string folder = Path.GetDirectoryName(g_fixture.DbFile);

            server.BuscarPathProgramaArreglo(new object[] { "P1", "P2" }, "", "E", "123", out object dataOut);

            Assert.Equal(new object[] { Path.Combine(folder, "E", "123", "P1"), Path.Combine(folder, "E", "123", "P2") }, (object[])dataOut);
        }

        [Fact]
        public void GenerarRMT_RecordsTheEvent()
        {
            using KSoConpe server = Login();

            // The returned id is the new row's id, and the stored event is the entries joined with
            // a vertical bar.
            int id = server.GenerarRMT(new object[] { "evento", "RMT1" });

            Assert.Equal(new object[] { "evento|RMT1" }, Rows(server, "SELECT evento FROM RMT WHERE id = " + id)[0]);
        }

        [Fact]
        public void AsignaEmpresa_ChangesTheSessionCompany()
        {
            using KSoConpe server = Login("fabio");

            // The new company is read back through Generic, where it sits at index 2.
            server.AsignaEmpresa(new object[] { "EMP2" });

            server.Generic(DataIn("fabio", "secreta"), out object dataOut);
            Assert.Equal("EMP2", ((object[])dataOut)[2]);
        }

        [Fact]
        public void EjecutarSQL_ReturnsTheRowsOrTheDatabaseError()
        {
            using KSoConpe server = Login();

            // 21 binds to the ? mark, and SQLite returns the product as a long, 42L.
            Assert.Equal(0, server.EjecutarSQL(new object[] { "SELECT ? * 2", 21 }, out object dataOut, out string error));
            Assert.Equal(new object[] { new object[] { 42L } }, (object[])dataOut);

            // A misspelled keyword gives code 1 with SQLite's message instead of an exception.
            Assert.Equal(1, server.EjecutarSQL(new object[] { "SELEC 1" }, out dataOut, out error));
            Assert.Contains("syntax error", error);
        }

        [Fact]
        public void ACallBeforeLogin_ThrowsTheServerMessage()
        {
            using KSoConpe server = new KSoConpe();
            server.Set_Appserver(g_fixture.Address, ServerFixture.Service);

            // Without ProgramLogin the server refuses the call. Its message, which names
            // ProgramLogin, is expected to reach the client inside a COMException.
            COMException e = Assert.Throws<COMException>(() => server.BuscarFechaServidor());
            Assert.Contains("ProgramLogin", e.Message);
        }

        [Fact]
        public void ALostSession_IsBuiltAgainAndLoggedInAgain()
        {
            using KSoConpe server = Login();
            CreateTable(server, "recuperar");

            // Restarting the process ends the server session but keeps the SQLite file, so the
            // three rows created above are still there.
            g_fixture.Stop();
            g_fixture.Start();

            object parameters = DBNull.Value;
            // This call is expected to succeed on the same object, so the client has to open a new
            // channel and sign in again with its earlier login data.
            object[] rows = (object[])server.AS_GetRecords("recuperar", -1, out int recsOut, 0, "", ref parameters, ref g_ownerData);
            Assert.Equal(3, recsOut);
            Assert.Equal(new object[] { 3L, "tres" }, rows[2]);
        }

        [Fact]
        public void Dispose_ClosesTheChannel()
        {
            // There is no using here because the test calls Dispose itself and then checks that a
            // later call fails with a COMException.
            KSoConpe server = Login();

            server.Dispose();

            Assert.Throws<COMException>(() => server.BuscarFechaServidor());
        }
    }
}
