/*
 * Checks how S_Fechas finds month bounds and Monday-to-Sunday week bounds, both from a date and
 * from a month number or a year plus week number. When the first week of a year starts in the
 * previous December, it is cut off at January 1. A date in the previous year's last week keeps its
 * real Monday. A second class checks that S_XML finds a node by name at any depth.
 */
using System;
using System.Xml;
using Util;
using Xunit;

namespace Util.Tests
{
    public class S_FechasTests
    {
        readonly S_Fechas fechas = new S_Fechas();

        [Fact]
        public void PrimerYUltimoDiaDelMes()
        {
            // The time of day is dropped from the result.
            Assert.Equal(new DateTime(2024, 2, 1), fechas.getPrimerDiadelMes(new DateTime(2024, 2, 15, 10, 30, 0)));
            // 2024 is a leap year, so February ends on the 29th.
            Assert.Equal(new DateTime(2024, 2, 29), fechas.getUltimoDiadelMes(new DateTime(2024, 2, 15)));
            int anio = DateTime.Now.Year;
            // Given only a month number, the current year is used.
            Assert.Equal(new DateTime(anio, 4, 1), fechas.getPrimerDiadelMes(4));
            Assert.Equal(new DateTime(anio, 4, 30), fechas.getUltimoDiadelMes(4));
        }

        [Fact]
        public void PrimerYUltimoDiaDeLaSemana_PorFecha()
        {
            // 2024-05-15 is a Wednesday, so its week runs from Monday the 13th to Sunday the 19th.
            Assert.Equal(new DateTime(2024, 5, 13), fechas.getPrimerDiaSemana(new DateTime(2024, 5, 15)));
            Assert.Equal(new DateTime(2024, 5, 19), fechas.getUltimoDiaSemana(new DateTime(2024, 5, 15)));
            // El 1 de enero de 2021 cae en la ultima semana de 2020
            Assert.Equal(new DateTime(2020, 12, 28), fechas.getPrimerDiaSemana(new DateTime(2021, 1, 1)));
            Assert.Equal(new DateTime(2021, 1, 3), fechas.getUltimoDiaSemana(new DateTime(2021, 1, 1)));
            // La semana 1 de 2026 empieza en 2025: se corta en el 1 de enero
            Assert.Equal(new DateTime(2026, 1, 1), fechas.getPrimerDiaSemana(new DateTime(2026, 1, 2)));
        }

        [Fact]
        public void PrimerYUltimoDiaDeLaSemana_PorAnioYSemana()
        {
            Assert.Equal(new DateTime(2026, 1, 1), fechas.getPrimerDiaSemana(2026, 1));
            Assert.Equal(new DateTime(2026, 1, 4), fechas.getUltimoDiaSemana(2026, 1));
            // Week 2 starts on the Monday right after the shortened week 1 (January 1 to 4).
            Assert.Equal(new DateTime(2026, 1, 5), fechas.getPrimerDiaSemana(2026, 2));
            // 2021: la semana 1 empieza el lunes 4 de enero
            Assert.Equal(new DateTime(2021, 1, 4), fechas.getPrimerDiaSemana(2021, 1));
            // Week 1 of 2021 starts on January 4, so week 2 runs from January 11 to 17.
            Assert.Equal(new DateTime(2021, 1, 17), fechas.getUltimoDiaSemana(2021, 2));
        }

    }

    public class S_XMLTests
    {
        [Fact]
        public void FindNode_EncuentraNodoAnidadoONull()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<a><b/><c><d>x</d></c></a>");
            // "d" sits under a/c, so the search has to go down through child nodes; a name that is
            // not found gives null.
            Assert.Equal("x", new S_XML().FindNode(doc.ChildNodes, "d").InnerText);
            Assert.Null(new S_XML().FindNode(doc.ChildNodes, "z"));
        }
    }
}
