/*
 * Integration tests that run both query commands against a live PostgreSQL database. One test
 * fills each prints table with two known rows and checks that they come back field for field. The
 * other points the connection at an unreachable port and expects one error and an empty result.
 */
using System;
using System.Linq;
using BELDETOR.Biometria.Properties;
using BELDETOR.Command.Huella_Digital;
using BELDETOR.Command.Personal;
using Npgsql;
using Xunit;

namespace BELDETOR.Tests
{
    /// <summary>
    /// Needs the schema loaded into the database that Settings.Default.ConexionBD names (see README).
    /// </summary>
    public class CommandTests
    {
        /// <summary>
        /// TRUNCATE empties the table first, so each run sees exactly these two rows; the values go
        /// in as parameters p0 to p7, four per row in column order.
        /// </summary>
        private static void Fill(string tabla, string curp)
        {
            using (NpgsqlConnection conexion = new NpgsqlConnection(Settings.Default.ConexionBD))
            using (NpgsqlCommand comando = new NpgsqlCommand("TRUNCATE " + tabla + "; INSERT INTO " + tabla + " VALUES (@p0, @p1, @p2, @p3), (@p4, @p5, @p6, @p7)", conexion))
            {
                object[] valores = { curp + "1", 1, 3, new byte[] { 1, 2, 3 }, curp + "2", 2, 7, new byte[0] };
                for (int i = 0; i < valores.Length; i++) comando.Parameters.AddWithValue("p" + i, valores[i]);
                conexion.Open();
                comando.ExecuteNonQuery();
            }
        }

        [Fact]
        public void EachCommandReturnsTheRowsOfItsTable()
        {
            Fill("hd_huella_digital", "BEBE");
            Fill("personal_huella_digital", "PERSONAL");

            HDBuscaHuellaCmd cmd = new HDBuscaHuellaCmd();
            Assert.Empty(cmd.Execute());
            // The rows are sorted before comparing because the SELECT has no ORDER BY; the second
            // row's empty print formats as an empty string, hence the trailing separator.
            Assert.Equal(new[] { "BEBE1|1|3|01-02-03", "BEBE2|2|7|" }, cmd.GetResultHuella().Select(h => h.sCURP + "|" + h.iMano + "|" + h.iDedo + "|" + BitConverter.ToString(h.bHuella)).OrderBy(h => h));

            PersonalObtenerHuellasCmd personalCmd = new PersonalObtenerHuellasCmd();
            Assert.Empty(personalCmd.Execute());
            Assert.Equal(new[] { "PERSONAL1|1|3|01-02-03", "PERSONAL2|2|7|" }, personalCmd.GetResultHuella().Select(h => h.sCurp + "|" + h.icveMano + "|" + h.icveDedo + "|" + BitConverter.ToString(h.bHuella)).OrderBy(h => h));
        }

        [Fact]
        public void ACommandWithTheDatabaseOutOfReachReturnsItsErrorAndAnEmptyList()
        {
            string conexion = Settings.Default.ConexionBD;
            // Port 1 makes Open fail, which Execute catches; the finally block restores the
            // setting so that later tests still reach the database.
            Settings.Default["ConexionBD"] = "Host=localhost;Port=1;Database=beldetor;Username=beldetor;Password=beldetor";
            try
            {
                HDBuscaHuellaCmd cmd = new HDBuscaHuellaCmd();
                Assert.Single(cmd.Execute());
                Assert.Empty(cmd.GetResultHuella());
            }
            finally
            {
                Settings.Default["ConexionBD"] = conexion;
            }
        }
    }
}
