/*
 * Searches an XmlNodeList depth first for the first node whose Name matches exactly, checking each
 * node before its children and a whole subtree before the next sibling; null means no match.
 */
using System;
using System.Xml;

namespace Util
{
    /// <summary>
    /// Clase que maneja diferentes metodos de utilidad al momento de manejar documentos XML
    /// </summary>
    public class S_XML
    {
        public XmlNode FindNode(XmlNodeList listaNodos, string nombreNodo)
        {
            if (listaNodos.Count > 0)
            {
                foreach (XmlNode nodo in listaNodos)
                {
                    if (nodo.Name.Equals(nombreNodo))
                        return nodo;
                    else
                    {
                        if (nodo.HasChildNodes)
                        {
                            XmlNode nodoEncontrado = FindNode(nodo.ChildNodes, nombreNodo);
                            // A null from the subtree lets the loop go on to the next sibling
                            // instead of stopping.
                            if (nodoEncontrado != null)
                                return nodoEncontrado;
                        }
                    }
                }
            }
            return null;
        }
    }
}
