// Example host: does the part of the COM host (a Delphi MIDAS client) that no COM host runs here.
// Each line of standard input is a method of KNmPrcco and its in-arguments, separated by tabs;
// the method is called late-bound and one line is printed: its return value and out and ref values.
namespace Cliente
{
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.InteropServices;

    using KNmPrccoBD;

    public static class Program
    {
        public static void Main()
        {
            using (var _servidor = new KNmPrcco())
            {
                String _linea;
                while ((_linea = Console.ReadLine()) != null)
                {
                    var _campos = _linea.Split('\t');
                    // A name that is not a public method gives null here and the next line throws,
                    // ending the loop; a name with several overloads throws
                    // AmbiguousMatchException.
                    var _metodo = typeof(KNmPrcco).GetMethod(_campos[0]);
                    var _parametros = _metodo.GetParameters();
                    var _argumentos = new Object[_parametros.Length];
                    var _siguiente = 1;
                    // Fields fill the in and ref parameters in order, and out parameters take
                    // none. Missing trailing fields leave null and extra ones are ignored, so
                    // "ProgramLogin\t[u|c]" fills only p_data_in.
                    foreach (var _parametro in _parametros.Where(_p => !_p.IsOut && _siguiente < _campos.Length))
                        _argumentos[_parametro.Position] = Convertir(_campos[_siguiente++], _parametro.ParameterType);
                    try
                    {
                        // Invoke writes the out and ref results back into _argumentos, which the
                        // next line reads.
                        var _resultado = _metodo.Invoke(_servidor, _argumentos);
                        var _valores = _parametros.Where(_p => _p.ParameterType.IsByRef).Select(_p => _argumentos[_p.Position]);
                        if (_metodo.ReturnType != typeof(void))
                            _valores = new[] { _resultado }.Concat(_valores);
                        Console.WriteLine(String.Join("\t", _valores.Select(Texto)));
                    }
                    catch (TargetInvocationException _ex) when (_ex.InnerException is COMException)
                    {
                        Console.WriteLine(_ex.InnerException.Message);
                    }
                }
            }
        }

        /// <summary>[a|b] is an array of strings, - is DBNull (a host's Null), anything else the text itself.</summary>
        private static Object Convertir(String texto, Type tipo)
        {
            // A ref or out parameter's type is T&, and ChangeType needs T itself.
            tipo = tipo.IsByRef ? tipo.GetElementType() : tipo;
            // The "-" and bracket forms apply only to parameters typed Object.
            if (tipo != typeof(Object))
                return Convert.ChangeType(texto, tipo);
            if (texto == "-")
                return DBNull.Value;
            if (texto.StartsWith("[") && texto.EndsWith("]"))
                return texto.Substring(1, texto.Length - 2).Split('|').Cast<Object>().ToArray();
            return texto;
        }

        /// <summary>
        /// The inverse of Convertir, so a printed value can be fed back as input.
        /// </summary>
        private static String Texto(Object valor)
        {
            return valor is DBNull ? "-" : valor is Object[] _valores ? "[" + String.Join("|", _valores.Select(Texto)) + "]" : Convert.ToString(valor);
        }
    }
}
