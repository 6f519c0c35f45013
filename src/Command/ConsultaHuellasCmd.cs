/*
 * Runs one fixed SQL query against the database named by Settings.Default.ConexionBD and turns
 * each row into a T through the subclass's Leer, so a subclass supplies only the query text and
 * the row mapping. Call Execute before GetResultHuella, since the list is filled only there.
 * Failures are caught and returned in the ExceptionList rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using BELDETOR.Biometria.Properties;
using BELDETOR.Dto;
using Npgsql;

namespace BELDETOR.Command
{
    /// <summary>
    /// Reads every row of a query over the stored prints into DTOs. An error goes into the
    /// ExceptionList that Execute returns, and the result is then empty.
    /// </summary>
    public abstract class ConsultaHuellasCmd<T>
    {
        private readonly string consulta;
        private List<T> resultHuella = new List<T>();

        protected ConsultaHuellasCmd(string consulta)
        {
            this.consulta = consulta;
        }

        protected abstract T Leer(IDataRecord fila);

        public ExceptionList Execute()
        {
            ExceptionList exceptionList = new ExceptionList();
            // A new list is made on each run instead of clearing the old one, so a list handed out
            // by an earlier GetResultHuella keeps its rows.
            resultHuella = new List<T>();
            try
            {
                using (NpgsqlConnection conexion = new NpgsqlConnection(Settings.Default.ConexionBD))
                using (NpgsqlCommand comando = new NpgsqlCommand(consulta, conexion))
                {
                    conexion.Open();
                    using (NpgsqlDataReader lector = comando.ExecuteReader())
                    {
                        while (lector.Read()) resultHuella.Add(Leer(lector));
                    }
                }
            }
            catch (Exception ex)
            {
                // Rows read before the failure are dropped, so a caller never gets a partial
                // result alongside an error.
                resultHuella.Clear();
                exceptionList.Add(ex);
            }
            return exceptionList;
        }

        public List<T> GetResultHuella()
        {
            return resultHuella;
        }
    }
}
