using System;
using System.Runtime.InteropServices;

namespace KSoConpeBD
{
    /// <summary>
    /// Interfaz COM de la clase KSoConpe
    /// </summary>    
    [Guid("9975D0BD-FF14-4EB1-86C6-ADCD112DC7D4")]
    [ComVisible(true)]
    public interface IKSoConpe
    {
        /// <summary>
        /// Metodo para asignar los parametros al Appserver
        /// </summary>        

        void Set_Appserver(string appServer, string serviceName);

        /// <summary>
        /// Metodo para ejecutar la función login del programa
        /// </summary>
        /// <param name="p_data_in">DatosEntrada vector de cadenas que contiene :
        /// (0) CODIGO PROGRAMA
        /// (1) CODIGO EMPRESA
        /// (2) CODIGO GRUPO
        /// (3) TIPO DE USUARIO
        /// (4) IDENTIFICACIÓN DEL USUARIO
        /// (5) CLAVE DEL DE USUARIO
        /// (6) USUARIO DEL SISTEMA
        /// (7) IP DEL COMPUTADOR
        /// (8) IDENTIFICADOR DEL COMPUTADOR
        /// (9) IDIOMA
        /// (10) PARAMETROS ADICIONALES</param>
        /// <param name="p_data_out">Datos de salida vector de cadenas que contiene :</param>
        /// <param name="p_txtError">Indica si se presento un error y el texto del mismo</param>        

        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        /// <summary>
        /// Metodo para ejecutar algunas funciones sin la variable modularKSoFMain y KAppServer
        /// </summary>
        /// <param name="pDataIN">
        /// (0) CODIGO PROGRAMA
        /// (1) CODIGO EMPRESA
        /// (2) CODIGO GRUPO
        /// (3) TIPO DE USUARIO
        /// (4) IDENTIFICACIÓN DEL USUARIO
        /// (5) CLAVE DEL DE USUARIO
        /// (6) USUARIO DEL SISTEMA
        /// (7) IP DEL COMPUTADOR
        /// (8) IDENTIFICADOR DEL COMPUTADOR
        /// (9) IDIOMA
        /// (10) PARAMETROS ADICIONALES</param>        
        /// <param name="pDataOUT">vector con resultados que retorna: </param>

        int Generic(object pDataIN, out object pDataOUT);

        /// <summary>
        /// Metodo para devolver la fecha actual
        /// </summary>
        /// <returns>Devuelve la fecha actual del servidor</returns>

        DateTime BuscarFechaServidor();

        /// <summary>
        /// Metodo para actualizar las salidas de un programa
        /// </summary>
        /// <param name="pStCodProg">Codigo de programa</param>

        void ActualizarSalidas(string pStCodProg);

        /// <summary>
        /// Metodo para devolver el path de un archivo
        /// </summary>
        /// <param name="pArrPrograma">Parametros de entrada</param>
        /// <param name="pStParams">Parametros de salida</param>
        /// <param name="pStTipUsua">Tipo de usuario: E=empleado,I=Instructor,A=Administrador</param>
        /// <param name="pStCodUsua">Numero del empleado, si es instructor el numero de invitado si es administarodr no se envía</param>
        /// <param name="pDataOUT">Variable en la que se devuelve un vector con el path del archivo</param>

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        /// <summary>
        /// Metodo para Generar un evento en RMT
        /// </summary>
        /// <param name="pDataIN">PDataIN vector que contiene :</param>
        /// <returns>Devuelve el resultado de generar el evento RMT</returns>

        int GenerarRMT(object pDataIN);

        /// <summary>
        /// Metodo para Asigna empresa
        /// </summary>
        /// <param name="pDataIN">PDataIN vector que contiene :</param>

        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Metodo para EjecutarSQL
        /// </summary>
        /// <param name="pDataIN">pDataIN vector que contiene</param>
        /// <param name="pDataOUT">variable para retornar resultados de consultasql</param>
        /// <param name="pStError">variable para retornar mensaje de error</param>
        /// <returns>El codigo de ejecucion</returns>
        
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
