/*
 * Builds the catalogue of geometry calculators for plane figures, triangles, circles and ellipses,
 * solids and analytic geometry. Each tool comes from Nova and pairs its input fields with a lambda
 * that reads an Entradas and fills a Saida with labelled results. When the inputs cannot form the
 * figure, the lambdas throw ErroCalculo with a message instead of returning a result. Five
 * triangle tools end in TresLados: one passes it the sides directly, and the side-angle-side and
 * angle-side-angle cases first fill a Saida with their derived values and then hand it over.
 * Angles are read and shown in degrees and converted with Rad and Graus around each trigonometric
 * call.
 */
using System;
using System.Collections.Generic;
using CalculadoraAcessivel.Matematica;

namespace CalculadoraAcessivel.Ferramentas
{
    /// <summary>Calculadoras geométricas: figuras planas, sólidos, triângulos e geometria analítica.</summary>
    internal static class FerramentasGeometria
    {
        /// <summary>
        /// Degrees-to-radians factor, used whenever a user angle goes into Math.Sin or Math.Cos;
        /// for example 90 * Rad is π/2.
        /// </summary>
        private const double Rad = Math.PI / 180.0;
        /// <summary>
        /// Radians-to-degrees factor, applied to every Math.Asin, Math.Acos, Math.Atan and
        /// Math.Atan2 result before it is shown; for example (π/2) * Graus is 90.
        /// </summary>
        private const double Graus = 180.0 / Math.PI;

        /// <summary>
        /// Every tool in this catalogue is created here with UsaUnidade set to true. Each lambda
        /// reads its inputs by position 0, 1, 2 and so on, and the Campo arguments for that tool
        /// are listed in the same order.
        /// </summary>
        private static Ferramenta Nova(string categoria, string nome, string descricao,
            Func<Entradas, Saida> calcular, params Campo[] campos)
        {
            return new Ferramenta
            {
                Categoria = categoria,
                Nome = nome,
                Descricao = descricao,
                Calcular = calcular,
                Campos = campos,
                UsaUnidade = true
            };
        }

        /// <summary>
        /// Short alias for Saida.F, so that numbers embedded in free-text result lines use the same
        /// formatting as the numeric results.
        /// </summary>
        private static string F(double v) { return Saida.F(v); }

        /// <summary>
        /// Builds a new list with new Ferramenta objects on each call, grouped by the category
        /// string passed to Nova. Within each category, the order of the Add calls sets the order
        /// of the tools.
        /// </summary>
        public static List<Ferramenta> Lista()
        {
            var lista = new List<Ferramenta>();

            // ---------------- Figuras planas ----------------

            lista.Add(Nova("Figuras planas", "Quadrado", "Área = lado², perímetro = 4 × lado, diagonal = lado × raiz de 2.",
                e =>
                {
                    // Worked example: side 2 gives area 4, perimeter 8, diagonal about 2.828,
                    // inscribed radius 1 and circumscribed radius about 1.414.
                    double l = e.Pos(0);
                    var s = new Saida();
                    s.Add("Área (lado²)", l * l, e.U(2));
                    s.Add("Perímetro (4 × lado)", 4 * l, e.U(1));
                    s.Add("Diagonal (lado × √2)", l * Math.Sqrt(2), e.U(1));
                    s.Add("Raio do círculo inscrito (lado ÷ 2)", l / 2, e.U(1));
                    // The circumscribed radius is computed again from l rather than reused from
                    // the diagonal line, because each Add call receives its own expression.
                    s.Add("Raio do círculo circunscrito (diagonal ÷ 2)", l * Math.Sqrt(2) / 2, e.U(1));
                    return s;
                },
                Campo.N("Lado", "Medida do lado do quadrado.")));

            lista.Add(Nova("Figuras planas", "Retângulo", "Área = base × altura, perímetro = 2 × (base + altura), diagonal pelo teorema de Pitágoras.",
                e =>
                {
                    double b = e.Pos(0), h = e.Pos(1);
                    var s = new Saida();
                    s.Add("Área (base × altura)", b * h, e.U(2));
                    s.Add("Perímetro (2 × (base + altura))", 2 * (b + h), e.U(1));
                    // Worked example: base 3 and height 4 give area 12, perimeter 14 and diagonal
                    // 5.
                    s.Add("Diagonal (√(base² + altura²))", Math.Sqrt(b * b + h * h), e.U(1));
                    return s;
                },
                Campo.N("Base", "Medida da base."),
                Campo.N("Altura", "Medida da altura.")));

            lista.Add(Nova("Figuras planas", "Paralelogramo", "Área = base × altura; perímetro = 2 × (base + lado).",
                e =>
                {
                    // Only base and height are required, and they give the area. The perimeter and
                    // the angle need the optional slanted side.
                    double b = e.Pos(0), h = e.Pos(1);
                    var s = new Saida();
                    s.Add("Área (base × altura)", b * h, e.U(2));
                    // When the optional third field is empty, the result has only the area line.
                    if (!e.Vazio(2))
                    {
                        double lado = e.Pos(2);
                        // The height is one leg of a right triangle whose hypotenuse is the
                        // slanted side, so it cannot exceed that side. This check also keeps h /
                        // lado at or below 1, which Math.Asin needs; when h equals the side, the
                        // angle is 90°.
                        if (h > lado) throw new Matematica.ErroCalculo("A altura não pode ser maior que o lado inclinado.");
                        s.Add("Perímetro (2 × (base + lado))", 2 * (b + lado), e.U(1));
                        // Worked example: height 3 and slanted side 6 give Asin(0.5) = 30° as the
                        // acute angle.
                        s.Add("Ângulo agudo: " + F(Math.Asin(h / lado) * Graus) + "°");
                    }
                    return s;
                },
                Campo.N("Base", "Medida da base."),
                Campo.N("Altura", "Distância entre a base e o lado oposto."),
                Campo.N("Lado inclinado (opcional)", "Para calcular o perímetro.")));

            lista.Add(Nova("Figuras planas", "Trapézio", "Área = (base maior + base menor) × altura ÷ 2.",
                e =>
                {
                    // B is the larger base and b2 the smaller, as the fields say, but no check
                    // orders them. The isosceles side squares (B − b2) / 2, so it comes out the
                    // same either way.
                    double B = e.Pos(0), b2 = e.Pos(1), h = e.Pos(2);
                    var s = new Saida();
                    s.Add("Área ((B + b) × h ÷ 2)", (B + b2) * h / 2, e.U(2));
                    s.Add("Base média ((B + b) ÷ 2)", (B + b2) / 2, e.U(1));
                    // The real perimeter needs both optional sides. If either one is missing, the
                    // tool shows the isosceles estimate instead. Worked example: B = 10, b = 4, h
                    // = 4 give area 28, mid-base 7, isosceles side √(16 + 9) = 5 and perimeter 24.
                    if (!e.Vazio(3) && !e.Vazio(4))
                        s.Add("Perímetro (B + b + lados)", B + b2 + e.Pos(3) + e.Pos(4), e.U(1));
                    else
                    {
                        // trapézio isósceles: lados iguais, baseados na diferença das bases
                        double lado = Math.Sqrt(h * h + Math.Pow((B - b2) / 2, 2));
                        s.Add("Se for isósceles: cada lado inclinado mede " + F(lado) + e.U(1) + " e o perímetro é " + F(B + b2 + 2 * lado) + e.U(1) + ".");
                    }
                    return s;
                },
                Campo.N("Base maior", "Medida da base maior."),
                Campo.N("Base menor", "Medida da base menor."),
                Campo.N("Altura", "Distância entre as bases."),
                Campo.N("Lado 1 (opcional)", "Um dos lados não paralelos."),
                Campo.N("Lado 2 (opcional)", "O outro lado não paralelo.")));

            lista.Add(Nova("Figuras planas", "Losango", "Área = diagonal maior × diagonal menor ÷ 2; o lado é obtido por Pitágoras com as meias diagonais.",
                e =>
                {
                    double D = e.Pos(0), d = e.Pos(1);
                    // Each side is the hypotenuse of a right triangle whose legs are half of each
                    // diagonal, so D² / 4 + d² / 4 equals (D/2)² + (d/2)². Worked example: D = 8
                    // and d = 6 give side 5, area 24 and perimeter 20.
                    double lado = Math.Sqrt(D * D / 4 + d * d / 4);
                    var s = new Saida();
                    s.Add("Área (D × d ÷ 2)", D * d / 2, e.U(2));
                    s.Add("Lado (√((D/2)² + (d/2)²))", lado, e.U(1));
                    s.Add("Perímetro (4 × lado)", 4 * lado, e.U(1));
                    // The angle at the end of the longer diagonal is twice atan(d / D), and the
                    // other angle is its supplement. With D = 8 and d = 6 these are about 73.74°
                    // and 106.26°. If the diagonals are entered swapped, the two angles simply
                    // come out in the other order.
                    s.Add("Ângulos internos: " + F(2 * Math.Atan(d / D) * Graus) + "° e " + F(180 - 2 * Math.Atan(d / D) * Graus) + "°");
                    // The height is the area divided by the side, since a rhombus is a
                    // parallelogram with every side as a base. With D = 8 and d = 6 this is 24 / 5
                    // = 4.8.
                    s.Add("Altura (área ÷ lado)", D * d / 2 / lado, e.U(1));
                    return s;
                },
                Campo.N("Diagonal maior", "Medida da diagonal maior."),
                Campo.N("Diagonal menor", "Medida da diagonal menor.")));

            lista.Add(Nova("Figuras planas", "Polígono regular", "Polígono com todos os lados e ângulos iguais (pentágono, hexágono...). Área = perímetro × apótema ÷ 2.",
                e =>
                {
                    // The side count is read as a whole number with bounds 3 and 100000. The lower
                    // bound keeps Math.PI / n at or below 60°, where the tangent and sine below
                    // are positive.
                    int n = e.IntPequeno(0, 3, 100000);
                    double l = e.Pos(1);
                    // The apothem comes from the right triangle formed by the centre, the middle
                    // of a side and a vertex, whose angle at the centre is π / n. Worked example:
                    // a hexagon with side 2 has apothem 2 / (2 × tan 30°) ≈ 1.732.
                    double apotema = l / (2 * Math.Tan(Math.PI / n));
                    // In the same triangle, the hypotenuse is the circumscribed radius. For the
                    // hexagon with side 2 it is 2 / (2 × sin 30°) = 2, which equals the side, as
                    // it must for a hexagon.
                    double raioCircunscrito = l / (2 * Math.Sin(Math.PI / n));
                    var s = new Saida();
                    s.Add("Polígono: " + NomePoligono(n));
                    // Area equals perimeter times apothem divided by 2. For the hexagon with side
                    // 2 this is 6 × 2 × 1.732 / 2 ≈ 10.392.
                    s.Add("Área (perímetro × apótema ÷ 2)", n * l * apotema / 2, e.U(2));
                    s.Add("Perímetro (n × lado)", n * l, e.U(1));
                    s.Add("Apótema (lado ÷ (2 × tg(180°/n)))", apotema, e.U(1));
                    s.Add("Raio do círculo circunscrito", raioCircunscrito, e.U(1));
                    // The interior angle divides by a double to keep fractions; for n = 7 it gives
                    // about 128.57° rather than a truncated integer. The exterior and central
                    // angles of a regular polygon are both 360 / n, so the same value is shown
                    // twice.
                    s.Add("Ângulo interno: " + F(180 * (n - 2) / (double)n) + "°; ângulo externo: " + F(360.0 / n) + "°; ângulo central: " + F(360.0 / n) + "°");
                    s.Add("Soma dos ângulos internos ((n − 2) × 180°): " + F(180 * (n - 2)) + "°");
                    // The cast to long comes before the multiplication because n can reach 100000,
                    // and n × (n − 3), about 10¹⁰, would overflow an int. For n = 6 the result is
                    // 9.
                    s.Add("Número de diagonais (n × (n − 3) ÷ 2): " + ((long)n * (n - 3) / 2));
                    // Set to 3 here. TresLados sets 3 or 4, the two-point tool sets 2, and several
                    // other tools never set it.
                    s.LinhasFaladas = 3;
                    return s;
                },
                Campo.N("Número de lados", "3 para triângulo, 5 para pentágono, 6 para hexágono..."),
                Campo.N("Lado", "Medida de cada lado.")));

            // ---------------- Triângulos ----------------

            lista.Add(Nova("Triângulos", "Triângulo por base e altura", "Área = base × altura ÷ 2.",
                e =>
                {
                    double b = e.Pos(0), h = e.Pos(1);
                    var s = new Saida();
                    s.Add("Área (base × altura ÷ 2)", b * h / 2, e.U(2));
                    return s;
                },
                Campo.N("Base", "Medida da base."),
                Campo.N("Altura", "Altura relativa à base.")));

            lista.Add(Nova("Triângulos", "Triângulo pelos três lados", "Usa a fórmula de Heron para a área e a lei dos cossenos para os ângulos. Classifica quanto aos lados e aos ângulos.",
                e => TresLados(e, e.Pos(0), e.Pos(1), e.Pos(2), null),
                Campo.N("Lado a", "Primeiro lado."),
                Campo.N("Lado b", "Segundo lado."),
                Campo.N("Lado c", "Terceiro lado.")));

            lista.Add(Nova("Triângulos", "Triângulo retângulo (Pitágoras)", "Preencha dois dos três campos (os catetos, ou um cateto e a hipotenusa). Teorema de Pitágoras: hipotenusa² = cateto² + cateto².",
                e =>
                {
                    // Field 0 is leg a, field 1 is leg b and field 2 is the hypotenuse. Each flag
                    // records whether that field was filled.
                    bool temA = !e.Vazio(0), temB = !e.Vazio(1), temC = !e.Vazio(2);
                    // Exactly two fields must be filled. With one field the triangle is
                    // underdetermined, and with all three the values could contradict each other,
                    // so both cases throw.
                    if ((temA ? 1 : 0) + (temB ? 1 : 0) + (temC ? 1 : 0) != 2)
                        throw new Matematica.ErroCalculo("Preencha exatamente dois campos: os dois catetos, ou um cateto e a hipotenusa.");
                    double a, b, c;
                    var s = new Saida();
                    // Since exactly two fields are filled, an empty hypotenuse means both legs are
                    // present. Worked example: legs 3 and 4 give hypotenuse 5.
                    if (!temC)
                    {
                        a = e.Pos(0); b = e.Pos(1);
                        c = Math.Sqrt(a * a + b * b);
                        s.Add("Hipotenusa (√(a² + b²))", c, e.U(1));
                    }
                    else
                    {
                        c = e.Pos(2);
                        double cateto = temA ? e.Pos(0) : e.Pos(1);
                        // A leg equal to or longer than the hypotenuse would make c² − cateto²
                        // zero or negative, so it is rejected before Math.Sqrt. Worked example:
                        // hypotenuse 5 with leg a = 3 gives leg b = 4.
                        if (cateto >= c) throw new Matematica.ErroCalculo("O cateto precisa ser menor que a hipotenusa.");
                        double outro = Math.Sqrt(c * c - cateto * cateto);
                        // Whichever leg was entered keeps its letter, and the computed one fills
                        // the other. This keeps the a and b labels consistent in the lines that
                        // follow.
                        if (temA) { a = cateto; b = outro; s.Add("Cateto b (√(c² − a²))", b, e.U(1)); }
                        else { b = cateto; a = outro; s.Add("Cateto a (√(c² − b²))", a, e.U(1)); }
                    }
                    s.Add("Área (a × b ÷ 2)", a * b / 2, e.U(2));
                    s.Add("Perímetro", a + b + c, e.U(1));
                    // Math.Atan2(a, b) is the angle whose opposite side is a and adjacent side is
                    // b. With legs 3 and 4 the two acute angles are about 36.87° and 53.13°, which
                    // add up to 90°.
                    s.Add("Ângulo oposto ao cateto a: " + F(Math.Atan2(a, b) * Graus) + "°; oposto ao cateto b: " + F(Math.Atan2(b, a) * Graus) + "°; ângulo reto: 90°");
                    // Twice the area can be written as a × b or as c × altitude, so the altitude
                    // is a × b / c. With 3, 4 and 5 this is 12 / 5 = 2.4.
                    s.Add("Altura relativa à hipotenusa (a × b ÷ c)", a * b / c, e.U(1));
                    // These are ratios taken from the opposite side, the adjacent side and the
                    // hypotenuse of the angle facing a. With 3, 4 and 5 they are 0.6, 0.8 and
                    // 0.75.
                    s.Add("Seno, cosseno e tangente do ângulo oposto a a: " + F(a / c) + "; " + F(b / c) + "; " + F(a / b));
                    s.LinhasFaladas = 3;
                    return s;
                },
                Campo.N("Cateto a", "Um lado do ângulo reto. Deixe vazio se for o desconhecido."),
                Campo.N("Cateto b", "O outro lado do ângulo reto."),
                Campo.N("Hipotenusa c", "Lado oposto ao ângulo reto.")));

            lista.Add(Nova("Triângulos", "Triângulo por dois lados e o ângulo entre eles", "Caso LAL: o terceiro lado vem da lei dos cossenos e a área é a × b × sen(ângulo) ÷ 2.",
                e =>
                {
                    double a = e.Pos(0), b = e.Pos(1), C = e.Pos(2);
                    // An angle of 180° or more cannot be the angle between two sides of a
                    // triangle, so it is rejected. Very small angles can still give a third side
                    // so short that TresLados rejects the triangle.
                    if (C >= 180) throw new Matematica.ErroCalculo("O ângulo precisa ser menor que 180 graus.");
                    // By the law of cosines, c² = a² + b² − 2ab·cos C. Worked example: a = 3, b =
                    // 4 and C = 90° give c = 5.
                    double c = Math.Sqrt(a * a + b * b - 2 * a * b * Math.Cos(C * Rad));
                    var s = new Saida();
                    s.Add("Terceiro lado (lei dos cossenos)", c, e.U(1));
                    // The Saida that already holds the third side is passed on, so that TresLados
                    // appends its lines after it instead of starting a new result.
                    return TresLados(e, a, b, c, s);
                },
                Campo.N("Lado a", "Primeiro lado."),
                Campo.N("Lado b", "Segundo lado."),
                Campo.N("Ângulo entre a e b (graus)", "Ângulo formado pelos dois lados.")));

            lista.Add(Nova("Triângulos", "Triângulo por um lado e dois ângulos", "Caso ALA: o terceiro ângulo completa 180 graus e os outros lados vêm da lei dos senos.",
                e =>
                {
                    double a = e.Pos(0), B = e.Pos(1), C = e.Pos(2);
                    // The angles must leave a positive remainder for the third angle. Otherwise A
                    // would be zero or negative and the sine in the law of sines would not
                    // describe a triangle.
                    if (B + C >= 180) throw new Matematica.ErroCalculo("A soma dos dois ângulos precisa ser menor que 180 graus.");
                    double A = 180 - B - C;
                    // k is the common ratio side / sin(opposite angle) from the law of sines.
                    // Worked example: a = 10 with B = C = 60° gives A = 60°, k ≈ 11.547 and b = c
                    // = 10.
                    double k = a / Math.Sin(A * Rad);
                    double b = k * Math.Sin(B * Rad);
                    double c = k * Math.Sin(C * Rad);
                    var s = new Saida();
                    s.Add("Ângulo oposto ao lado informado: " + F(A) + "°");
                    s.Add("Lado b (oposto ao primeiro ângulo)", b, e.U(1));
                    s.Add("Lado c (oposto ao segundo ângulo)", c, e.U(1));
                    // The angle-side-angle case also hands its partly filled Saida to TresLados,
                    // which then checks the triangle inequality and adds area, angles and
                    // classification.
                    return TresLados(e, a, b, c, s);
                },
                Campo.N("Lado", "O lado conhecido."),
                Campo.N("Primeiro ângulo adjacente (graus)", "Um ângulo junto ao lado."),
                Campo.N("Segundo ângulo adjacente (graus)", "O outro ângulo junto ao lado.")));

            lista.Add(Nova("Triângulos", "Triângulo equilátero", "Todos os lados iguais. Altura = lado × raiz de 3 ÷ 2; área = lado² × raiz de 3 ÷ 4.",
                e =>
                {
                    double l = e.Pos(0);
                    var s = new Saida();
                    // Worked example: side 2 gives area √3 ≈ 1.732, height ≈ 1.732, inscribed
                    // radius ≈ 0.577 and circumscribed radius ≈ 1.155. The circumscribed radius is
                    // twice the inscribed one.
                    s.Add("Área (lado² × √3 ÷ 4)", l * l * Math.Sqrt(3) / 4, e.U(2));
                    s.Add("Perímetro (3 × lado)", 3 * l, e.U(1));
                    s.Add("Altura (lado × √3 ÷ 2)", l * Math.Sqrt(3) / 2, e.U(1));
                    s.Add("Raio do círculo inscrito", l * Math.Sqrt(3) / 6, e.U(1));
                    s.Add("Raio do círculo circunscrito", l * Math.Sqrt(3) / 3, e.U(1));
                    s.Add("Ângulos internos: 60° cada.");
                    return s;
                },
                Campo.N("Lado", "Medida do lado.")));

            // ---------------- Círculo e elipse ----------------

            lista.Add(Nova("Círculo e elipse", "Círculo", "Informe o raio ou o diâmetro. Área = π × raio², comprimento da circunferência = 2 × π × raio.",
                e =>
                {
                    double r = e.Pos(0);
                    // Option index 1 is the second choice listed on the field, "Diâmetro". From
                    // here on r always holds the radius.
                    if (e.Op(1) == 1) r /= 2; // informou o diâmetro
                    var s = new Saida();
                    s.Add("Área (π × r²)", Math.PI * r * r, e.U(2));
                    s.Add("Comprimento da circunferência (2 × π × r)", 2 * Math.PI * r, e.U(1));
                    // The line shows whichever measure the user did not enter: the radius when a
                    // diameter was given, and the diameter when a radius was given.
                    s.Add(e.Op(1) == 1 ? "Raio" : "Diâmetro", e.Op(1) == 1 ? r : 2 * r, e.U(1));
                    // This Add takes two strings, one with the π symbol and one built with
                    // Formatacao.Falavel and the word "pi". With radius 3 the area reads 9π.
                    s.Add("Área em função de pi: " + F(r * r) + "π" + e.U(2),
                          "Área em função de pi: " + Formatacao.Falavel(F(r * r)) + " pi");
                    return s;
                },
                Campo.N("Medida", "O raio ou o diâmetro."),
                Campo.O("A medida é", "Diga se a medida é o raio ou o diâmetro.", "Raio", "Diâmetro")));

            lista.Add(Nova("Círculo e elipse", "Setor e arco de círculo", "Parte do círculo limitada por dois raios. Área = π × r² × ângulo ÷ 360; arco = 2 × π × r × ângulo ÷ 360.",
                e =>
                {
                    double r = e.Pos(0), ang = e.Pos(1);
                    // 360° is accepted, and gives the whole circle with a zero-length chord.
                    if (ang > 360) throw new Matematica.ErroCalculo("O ângulo do setor vai até 360 graus.");
                    double arco = 2 * Math.PI * r * ang / 360.0;
                    var s = new Saida();
                    s.Add("Área do setor", Math.PI * r * r * ang / 360.0, e.U(2));
                    s.Add("Comprimento do arco", arco, e.U(1));
                    s.Add("Perímetro do setor (arco + 2 raios)", arco + 2 * r, e.U(1));
                    // Worked example: r = 2 and 90° give sector area π ≈ 3.1416, arc π, sector
                    // perimeter π + 4 and chord 2 × 2 × sin 45° ≈ 2.828.
                    s.Add("Corda (2 × r × sen(ângulo ÷ 2))", 2 * r * Math.Sin(ang * Rad / 2), e.U(1));
                    // The segment area is the sector area minus the triangle made by the two
                    // radii, which combine into r² / 2 × (θ − sin θ) with θ in radians. For r = 2
                    // and 90° this is 2 × (π/2 − 1) ≈ 1.142.
                    s.Add("Área do segmento circular (entre a corda e o arco)", r * r / 2 * (ang * Rad - Math.Sin(ang * Rad)), e.U(2));
                    return s;
                },
                Campo.N("Raio", "Raio do círculo."),
                Campo.N("Ângulo central (graus)", "Abertura do setor.")));

            lista.Add(Nova("Círculo e elipse", "Coroa circular", "Região entre dois círculos com o mesmo centro. Área = π × (R² − r²).",
                e =>
                {
                    double R = e.Pos(0), r = e.Pos(1);
                    // Equal radii would leave no region, and a larger inner radius would give a
                    // negative area, so both are rejected. Worked example: R = 5 and r = 3 give
                    // area 16π ≈ 50.27 and width 2.
                    if (r >= R) throw new Matematica.ErroCalculo("O raio menor precisa ser menor que o raio maior.");
                    var s = new Saida();
                    s.Add("Área (π × (R² − r²))", Math.PI * (R * R - r * r), e.U(2));
                    s.Add("Largura da coroa (R − r)", R - r, e.U(1));
                    return s;
                },
                Campo.N("Raio maior", "Raio do círculo externo."),
                Campo.N("Raio menor", "Raio do círculo interno.")));

            lista.Add(Nova("Círculo e elipse", "Elipse", "Área = π × a × b. O perímetro usa a aproximação de Ramanujan.",
                e =>
                {
                    double a = e.Pos(0), b = e.Pos(1);
                    // The semi-axes are swapped when needed so that a ≥ b. This keeps 1 − b² / a²
                    // and a² − b² non-negative for the eccentricity and focal-distance square
                    // roots, whichever order the user typed.
                    if (b > a) { double t = a; a = b; b = t; }
                    // h = ((a − b) / (a + b))² always lies between 0 and 1, and it is 0 for a
                    // circle.
                    double h = Math.Pow(a - b, 2) / Math.Pow(a + b, 2);
                    // This is Ramanujan's second approximation, π(a + b)(1 + 3h / (10 + √(4 −
                    // 3h))). With a = b it reduces to 2πa. Worked example: a = 5 and b = 3 give h
                    // = 0.0625 and a perimeter of about 25.53.
                    double perimetro = Math.PI * (a + b) * (1 + 3 * h / (10 + Math.Sqrt(4 - 3 * h)));
                    var s = new Saida();
                    s.Add("Área (π × a × b)", Math.PI * a * b, e.U(2));
                    s.Add("Perímetro aproximado (Ramanujan)", perimetro, e.U(1));
                    // With a = 5 and b = 3, the eccentricity is √(1 − 9/25) = 0.8 and each focus
                    // lies 4 from the centre.
                    s.Add("Excentricidade", Math.Sqrt(1 - (b * b) / (a * a)));
                    s.Add("Distância do centro a cada foco", Math.Sqrt(a * a - b * b), e.U(1));
                    return s;
                },
                Campo.N("Semieixo maior (a)", "Metade do eixo maior."),
                Campo.N("Semieixo menor (b)", "Metade do eixo menor.")));

            // ---------------- Sólidos ----------------

            lista.Add(Nova("Sólidos (geometria espacial)", "Cubo", "Volume = aresta³; área total = 6 × aresta².",
                e =>
                {
                    double l = e.Pos(0);
                    var s = new Saida();
                    s.Add("Volume (aresta³)", l * l * l, e.U(3));
                    s.Add("Área total (6 × aresta²)", 6 * l * l, e.U(2));
                    s.Add("Área de uma face", l * l, e.U(2));
                    s.Add("Diagonal de uma face (aresta × √2)", l * Math.Sqrt(2), e.U(1));
                    // The face diagonal and one edge form a right triangle whose hypotenuse is the
                    // space diagonal, which gives √(2 + 1) = √3 times the edge. For an edge of 2
                    // the space diagonal is about 3.464.
                    s.Add("Diagonal do cubo (aresta × √3)", l * Math.Sqrt(3), e.U(1));
                    return s;
                },
                Campo.N("Aresta", "Medida da aresta.")));

            lista.Add(Nova("Sólidos (geometria espacial)", "Paralelepípedo (bloco retangular)", "Volume = comprimento × largura × altura; área total = 2 × (cl + ca + la).",
                e =>
                {
                    double c = e.Pos(0), l = e.Pos(1), a = e.Pos(2);
                    var s = new Saida();
                    s.Add("Volume (c × l × a)", c * l * a, e.U(3));
                    s.Add("Área total", 2 * (c * l + c * a + l * a), e.U(2));
                    s.Add("Diagonal (√(c² + l² + a²))", Math.Sqrt(c * c + l * l + a * a), e.U(1));
                    // A capacity line appears only when the unit text is exactly "cm" or "m". A
                    // litre is 1000 cm³ and a cubic metre is 1000 litres. Worked example: a 10 ×
                    // 10 × 10 cm block holds 1 litre. Any other unit leaves this line out.
                    if (e.Unidade == "cm") s.Add("Capacidade: " + F(c * l * a / 1000.0) + " litros.");
                    else if (e.Unidade == "m") s.Add("Capacidade: " + F(c * l * a * 1000.0) + " litros.");
                    return s;
                },
                Campo.N("Comprimento", "Medida do comprimento."),
                Campo.N("Largura", "Medida da largura."),
                Campo.N("Altura", "Medida da altura.")));

            lista.Add(Nova("Sólidos (geometria espacial)", "Esfera", "Volume = 4/3 × π × raio³; área da superfície = 4 × π × raio².",
                e =>
                {
                    double r = e.Pos(0);
                    var s = new Saida();
                    s.Add("Volume (4/3 × π × r³)", 4.0 / 3.0 * Math.PI * r * r * r, e.U(3));
                    s.Add("Área da superfície (4 × π × r²)", 4 * Math.PI * r * r, e.U(2));
                    s.Add("Diâmetro", 2 * r, e.U(1));
                    return s;
                },
                Campo.N("Raio", "Raio da esfera.")));

            lista.Add(Nova("Sólidos (geometria espacial)", "Cilindro", "Volume = π × r² × altura; área lateral = 2 × π × r × altura.",
                e =>
                {
                    double r = e.Pos(0), h = e.Pos(1);
                    var s = new Saida();
                    s.Add("Volume (π × r² × h)", Math.PI * r * r * h, e.U(3));
                    s.Add("Área lateral (2 × π × r × h)", 2 * Math.PI * r * h, e.U(2));
                    s.Add("Área de cada base (π × r²)", Math.PI * r * r, e.U(2));
                    s.Add("Área total (lateral + 2 bases)", 2 * Math.PI * r * h + 2 * Math.PI * r * r, e.U(2));
                    // The same litre conversion as the block: 1000 cm³ per litre and 1000 litres
                    // per m³. Worked example: r = 10 cm and h = 10 cm give about 3141.6 cm³, or
                    // 3.14 litres.
                    if (e.Unidade == "cm") s.Add("Capacidade: " + F(Math.PI * r * r * h / 1000.0) + " litros.");
                    else if (e.Unidade == "m") s.Add("Capacidade: " + F(Math.PI * r * r * h * 1000.0) + " litros.");
                    return s;
                },
                Campo.N("Raio da base", "Raio do círculo da base."),
                Campo.N("Altura", "Altura do cilindro.")));

            lista.Add(Nova("Sólidos (geometria espacial)", "Cone", "Volume = π × r² × altura ÷ 3; geratriz = raiz de (r² + altura²); área lateral = π × r × geratriz.",
                e =>
                {
                    double r = e.Pos(0), h = e.Pos(1);
                    // The slant height is the hypotenuse formed by the radius and the height.
                    // Worked example: r = 3 and h = 4 give g = 5, volume 12π ≈ 37.70, lateral area
                    // 15π and total area 24π.
                    double g = Math.Sqrt(r * r + h * h);
                    var s = new Saida();
                    s.Add("Volume (π × r² × h ÷ 3)", Math.PI * r * r * h / 3, e.U(3));
                    s.Add("Geratriz (√(r² + h²))", g, e.U(1));
                    s.Add("Área lateral (π × r × g)", Math.PI * r * g, e.U(2));
                    s.Add("Área da base (π × r²)", Math.PI * r * r, e.U(2));
                    s.Add("Área total", Math.PI * r * g + Math.PI * r * r, e.U(2));
                    return s;
                },
                Campo.N("Raio da base", "Raio do círculo da base."),
                Campo.N("Altura", "Altura do cone.")));

            lista.Add(Nova("Sólidos (geometria espacial)", "Tronco de cone", "Cone cortado por um plano paralelo à base. Volume = π × h × (R² + R × r + r²) ÷ 3.",
                e =>
                {
                    double R = e.Pos(0), r = e.Pos(1), h = e.Pos(2);
                    // The slant height squares R − r, so it comes out the same if the two radii
                    // are swapped. The volume and area formulas are also symmetric in R and r.
                    double g = Math.Sqrt(h * h + (R - r) * (R - r));
                    var s = new Saida();
                    // With r equal to 0 these formulas become the cone's, and with r equal to R
                    // they become the cylinder's, whose volume is πR²h.
                    s.Add("Volume", Math.PI * h * (R * R + R * r + r * r) / 3, e.U(3));
                    s.Add("Geratriz", g, e.U(1));
                    s.Add("Área lateral (π × g × (R + r))", Math.PI * g * (R + r), e.U(2));
                    s.Add("Área total", Math.PI * g * (R + r) + Math.PI * (R * R + r * r), e.U(2));
                    return s;
                },
                Campo.N("Raio da base maior", "Raio maior."),
                Campo.N("Raio da base menor", "Raio menor."),
                Campo.N("Altura", "Distância entre as bases.")));

            lista.Add(Nova("Sólidos (geometria espacial)", "Pirâmide regular", "Base em polígono regular. Volume = área da base × altura ÷ 3.",
                e =>
                {
                    int n = e.IntPequeno(0, 3, 1000);
                    double l = e.Pos(1), h = e.Pos(2);
                    // The base apothem and area follow the same construction as the regular
                    // polygon tool, here with bounds 3 to 1000 for the side count.
                    double apotemaBase = l / (2 * Math.Tan(Math.PI / n));
                    double areaBase = n * l * apotemaBase / 2;
                    // The face apothem is the hypotenuse formed by the pyramid height and the base
                    // apothem. Worked example: a square base with side 2 and height 3 has base
                    // apothem 1, base area 4, volume 4 and face apothem √10 ≈ 3.162.
                    double apotemaPiramide = Math.Sqrt(h * h + apotemaBase * apotemaBase);
                    double raioCircunscrito = l / (2 * Math.Sin(Math.PI / n));
                    // The lateral edge runs from the apex to a base vertex, so it combines the
                    // height with the circumscribed radius instead of the apothem. In the square
                    // example the radius is √2 and the edge is √11 ≈ 3.317.
                    double arestaLateral = Math.Sqrt(h * h + raioCircunscrito * raioCircunscrito);
                    var s = new Saida();
                    s.Add("Base: " + NomePoligono(n));
                    s.Add("Volume (área da base × h ÷ 3)", areaBase * h / 3, e.U(3));
                    s.Add("Área da base", areaBase, e.U(2));
                    s.Add("Área lateral (n × lado × apótema da pirâmide ÷ 2)", n * l * apotemaPiramide / 2, e.U(2));
                    s.Add("Área total", areaBase + n * l * apotemaPiramide / 2, e.U(2));
                    s.Add("Apótema da pirâmide (altura de cada face)", apotemaPiramide, e.U(1));
                    s.Add("Aresta lateral", arestaLateral, e.U(1));
                    s.LinhasFaladas = 3;
                    return s;
                },
                Campo.N("Número de lados da base", "4 para base quadrada, 3 para triangular..."),
                Campo.N("Aresta da base", "Lado do polígono da base."),
                Campo.N("Altura", "Altura da pirâmide.")));

            lista.Add(Nova("Sólidos (geometria espacial)", "Prisma regular", "Base em polígono regular. Volume = área da base × altura.",
                e =>
                {
                    int n = e.IntPequeno(0, 3, 1000);
                    double l = e.Pos(1), h = e.Pos(2);
                    // n·l² / (4·tan(π/n)) is the polygon area n·l·apothem / 2 with the apothem
                    // substituted in. For a hexagon with side 2 it gives about 10.392, the same as
                    // the polygon tool.
                    double areaBase = n * l * l / (4 * Math.Tan(Math.PI / n));
                    var s = new Saida();
                    s.Add("Base: " + NomePoligono(n));
                    s.Add("Volume (área da base × altura)", areaBase * h, e.U(3));
                    s.Add("Área da base", areaBase, e.U(2));
                    s.Add("Área lateral (n × lado × altura)", n * l * h, e.U(2));
                    s.Add("Área total", 2 * areaBase + n * l * h, e.U(2));
                    s.LinhasFaladas = 3;
                    return s;
                },
                Campo.N("Número de lados da base", "3 para prisma triangular, 6 para hexagonal..."),
                Campo.N("Aresta da base", "Lado do polígono da base."),
                Campo.N("Altura", "Altura do prisma.")));

            lista.Add(Nova("Sólidos (geometria espacial)", "Tetraedro regular", "Pirâmide de quatro faces triangulares iguais. Volume = aresta³ ÷ (6 × raiz de 2).",
                e =>
                {
                    double a = e.Pos(0);
                    var s = new Saida();
                    // Worked example: an edge of 1 gives volume about 0.1179, total area about
                    // 1.732 (four equilateral faces of √3 / 4 each) and height about 0.8165.
                    s.Add("Volume (a³ ÷ (6√2))", a * a * a / (6 * Math.Sqrt(2)), e.U(3));
                    s.Add("Área total (a² × √3)", a * a * Math.Sqrt(3), e.U(2));
                    s.Add("Altura (a × √(2/3))", a * Math.Sqrt(2.0 / 3), e.U(1));
                    return s;
                },
                Campo.N("Aresta", "Medida de cada aresta.")));

            // ---------------- Geometria analítica ----------------

            lista.Add(Nova("Geometria analítica", "Dois pontos: distância, ponto médio e reta", "Distância = raiz de ((x₂ − x₁)² + (y₂ − y₁)²). Também calcula o ponto médio, o coeficiente angular e a equação da reta.",
                e =>
                {
                    // These coordinates are read with N rather than Pos, since coordinates may be
                    // zero or negative.
                    double x1 = e.N(0), y1 = e.N(1), x2 = e.N(2), y2 = e.N(3);
                    double dx = x2 - x1, dy = y2 - y1;
                    var s = new Saida();
                    s.Add("Distância entre os pontos", Math.Sqrt(dx * dx + dy * dy), e.U(1));
                    s.Add("Ponto médio: (" + F((x1 + x2) / 2) + "; " + F((y1 + y2) / 2) + ")");
                    // Distance and midpoint come first because they exist even for coincident
                    // points. The early return then skips the slope and both line equations when
                    // the points are the same.
                    if (dx == 0 && dy == 0)
                    {
                        s.Add("Os dois pontos são iguais; não definem uma reta.");
                        return s;
                    }
                    // A vertical line has no slope and no reduced form. In that case only the
                    // vertical line text is added, and execution still reaches the general
                    // equation below.
                    if (dx == 0)
                        s.Add("Reta vertical: x = " + F(x1) + " (coeficiente angular não existe).");
                    else
                    {
                        double m = dy / dx;
                        // h is the y-intercept, found by putting the first point into y = m·x + h.
                        // Worked example: (1; 2) and (4; 6) give m ≈ 1.333, h ≈ 0.667, an
                        // inclination of about 53.13° and a distance of 5.
                        double h = y1 - m * x1;
                        s.Add("Coeficiente angular m = " + F(m) + "; inclinação de " + F(Math.Atan(m) * Graus) + "°");
                        // The sign of h is written as a word and its absolute value is formatted
                        // after it, so the line never shows a "+ −" pair. The second string is the
                        // variant built with Formatacao.Falavel.
                        s.Add("Equação reduzida: y = " + F(m) + "x " + (h < 0 ? "− " : "+ ") + F(Math.Abs(h)),
                              "Equação reduzida: y igual a " + Formatacao.Falavel(F(m)) + " x " + (h < 0 ? "menos " : "mais ") + Formatacao.Falavel(F(Math.Abs(h))));
                    }
                    // equação geral: (y2 − y1)x − (x2 − x1)y + (x2 − x1)y1 − (y2 − y1)x1 = 0
                    double A = dy, B = -dx, C = dx * y1 - dy * x1;
                    // For (1; 2) and (4; 6), A = 4, B = −3 and C = 2, which gives "4x − 3y + 2 =
                    // 0". This equation is also produced for vertical lines, where A = dy and B =
                    // 0.
                    s.Add("Equação geral: " + F(A) + "x " + (B < 0 ? "− " : "+ ") + F(Math.Abs(B)) + "y " + (C < 0 ? "− " : "+ ") + F(Math.Abs(C)) + " = 0");
                    // Set to 2 here, while the polygon, right-triangle and solid tools above use
                    // 3.
                    s.LinhasFaladas = 2;
                    return s;
                },
                Campo.N("x₁", "Abscissa do primeiro ponto."),
                Campo.N("y₁", "Ordenada do primeiro ponto."),
                Campo.N("x₂", "Abscissa do segundo ponto."),
                Campo.N("y₂", "Ordenada do segundo ponto.")));

            lista.Add(Nova("Geometria analítica", "Triângulo por coordenadas", "Área pelo determinante dos três vértices. Informa se os pontos estão alinhados.",
                e =>
                {
                    double ax = e.N(0), ay = e.N(1), bx = e.N(2), by = e.N(3), cx = e.N(4), cy = e.N(5);
                    // det is twice the signed area of triangle ABC, with a sign that depends on
                    // the order of the vertices. Only its absolute value is used afterwards.
                    double det = ax * (by - cy) + bx * (cy - ay) + cx * (ay - by);
                    var s = new Saida();
                    // A near-zero determinant means the points lie on one line, so the tool
                    // reports collinearity and returns before computing sides. The fixed threshold
                    // of 1e-12 does not scale with the size of the coordinates.
                    if (Math.Abs(det) < 1e-12)
                    {
                        s.Add("Os três pontos estão alinhados (colineares): não formam triângulo.");
                        return s;
                    }
                    // lado1 is BC, the side opposite A, lado2 is CA and lado3 is AB, which is why
                    // the later line prints them as AB, BC, CA in the order lado3, lado1, lado2.
                    double lado1 = Math.Sqrt(Math.Pow(bx - cx, 2) + Math.Pow(by - cy, 2));
                    double lado2 = Math.Sqrt(Math.Pow(ax - cx, 2) + Math.Pow(ay - cy, 2));
                    double lado3 = Math.Sqrt(Math.Pow(ax - bx, 2) + Math.Pow(ay - by, 2));
                    // Worked example: A(0; 0), B(4; 0) and C(0; 3) give det = 12, area 6, sides AB
                    // = 4, BC = 5 and CA = 3, perimeter 12 and centroid about (1.333; 1).
                    s.Add("Área (|determinante| ÷ 2)", Math.Abs(det) / 2, e.U(2));
                    s.Add("Perímetro", lado1 + lado2 + lado3, e.U(1));
                    s.Add("Baricentro: (" + F((ax + bx + cx) / 3) + "; " + F((ay + by + cy) / 3) + ")");
                    s.Add("Lados: AB = " + F(lado3) + ", BC = " + F(lado1) + ", CA = " + F(lado2));
                    return s;
                },
                Campo.N("x do ponto A", ""), Campo.N("y do ponto A", ""),
                Campo.N("x do ponto B", ""), Campo.N("y do ponto B", ""),
                Campo.N("x do ponto C", ""), Campo.N("y do ponto C", "")));

            lista.Add(Nova("Geometria analítica", "Equação da circunferência", "Com centro (a; b) e raio r: equação reduzida (x − a)² + (y − b)² = r² e equação geral.",
                e =>
                {
                    double a = e.N(0), b = e.N(1), r = e.Pos(2);
                    var s = new Saida();
                    // sinal writes the term for "x − a". A zero centre coordinate produces no
                    // term, a positive one produces " − a", and a negative one produces " + |a|",
                    // so no double sign appears.
                    Func<double, string> sinal = v => v == 0 ? "" : (v > 0 ? " − " + F(v) : " + " + F(-v));
                    s.Add("Equação reduzida: (x" + sinal(a) + ")² + (y" + sinal(b) + ")² = " + F(r * r));
                    // Expanding (x − a)² + (y − b)² = r² gives D = −2a, E = −2b and F = a² + b² −
                    // r². Worked example: centre (2; −3) and r = 4 give "(x − 2)² + (y + 3)² = 16"
                    // and "x² + y² − 4x + 6y − 3 = 0".
                    double D = -2 * a, E = -2 * b, Fg = a * a + b * b - r * r;
                    s.Add("Equação geral: x² + y² " + (D < 0 ? "− " : "+ ") + F(Math.Abs(D)) + "x " + (E < 0 ? "− " : "+ ") + F(Math.Abs(E)) + "y " + (Fg < 0 ? "− " : "+ ") + F(Math.Abs(Fg)) + " = 0");
                    s.Add("Área do círculo", Math.PI * r * r, e.U(2));
                    s.Add("Comprimento da circunferência", 2 * Math.PI * r, e.U(1));
                    return s;
                },
                Campo.N("a (x do centro)", "Abscissa do centro."),
                Campo.N("b (y do centro)", "Ordenada do centro."),
                Campo.N("Raio", "Raio da circunferência.")));

            lista.Add(Nova("Geometria analítica", "Distância de ponto a reta", "Distância do ponto (x₀; y₀) à reta ax + by + c = 0: |a·x₀ + b·y₀ + c| ÷ raiz de (a² + b²).",
                e =>
                {
                    double a = e.N(0), b = e.N(1), c = e.N(2), x0 = e.N(3), y0 = e.N(4);
                    // When both a and b are zero, the expression is not a line and the denominator
                    // √(a² + b²) would be zero, so the input is rejected first.
                    if (a == 0 && b == 0) throw new Matematica.ErroCalculo("a e b não podem ser ambos zero.");
                    double d = Math.Abs(a * x0 + b * y0 + c) / Math.Sqrt(a * a + b * b);
                    var s = new Saida();
                    s.Add("Distância", d, e.U(1));
                    // The distance is compared with a small tolerance rather than exact zero,
                    // because rounding can leave a tiny positive value for a point that lies on
                    // the line.
                    if (d < 1e-12) s.Add("O ponto está sobre a reta.");
                    return s;
                },
                Campo.N("a", "Coeficiente de x na reta."),
                Campo.N("b", "Coeficiente de y na reta."),
                Campo.N("c", "Termo independente da reta."),
                Campo.N("x₀", "Abscissa do ponto."),
                Campo.N("y₀", "Ordenada do ponto.")));

            return lista;
        }

        /// <summary>Calcula os elementos de um triângulo a partir de seus três lados (fórmula de Heron).</summary>
        private static Saida TresLados(Entradas e, double a, double b, double c, Saida existente)
        {
            // The strict inequality rejects degenerate triangles where one side equals the sum of
            // the other two. Such triangles would have zero area, and the later divisions by area
            // would fail.
            if (a + b <= c || a + c <= b || b + c <= a)
                throw new Matematica.ErroCalculo("Essas medidas não formam um triângulo: cada lado precisa ser menor que a soma dos outros dois.");
            // When a caller passes its own Saida, every line added here is appended after what it
            // already wrote. Otherwise a new Saida is started.
            var s = existente ?? new Saida();
            double p = (a + b + c) / 2;
            // Heron's formula with semiperimeter p. Worked example: sides 3, 4 and 5 give p = 6
            // and area √(6 × 3 × 2 × 1) = 6.
            double area = Math.Sqrt(p * (p - a) * (p - b) * (p - c));
            // The cosine is clamped to [−1, 1] because rounding on nearly flat triangles can push
            // it slightly past those bounds, and Math.Acos would return NaN. For 3, 4 and 5, angle
            // A is acos(0.8) ≈ 36.87° and B is acos(0.6) ≈ 53.13°.
            double anguloA = Math.Acos(Math.Max(-1, Math.Min(1, (b * b + c * c - a * a) / (2 * b * c)))) * Graus;
            double anguloB = Math.Acos(Math.Max(-1, Math.Min(1, (a * a + c * c - b * b) / (2 * a * c)))) * Graus;
            // The third angle comes from the 180° sum rather than a third Acos, so the three shown
            // angles always add up to exactly 180. For 3, 4 and 5 it is 90°.
            double anguloC = 180 - anguloA - anguloB;
            s.Add("Área (fórmula de Heron)", area, e.U(2));
            s.Add("Perímetro", a + b + c, e.U(1));
            s.Add("Ângulos: oposto a a = " + F(anguloA) + "°, oposto a b = " + F(anguloB) + "°, oposto ao terceiro lado = " + F(anguloC) + "°");
            // classificação quanto aos lados
            double tol = 1e-9 * Math.Max(a, Math.Max(b, c));
            // Sides are compared with a tolerance relative to the longest side, so values derived
            // through trigonometry still count as equal. Two matches, a = b and b = c, are enough
            // for equilateral, and any single match gives isosceles.
            string porLados = Math.Abs(a - b) < tol && Math.Abs(b - c) < tol ? "equilátero"
                : (Math.Abs(a - b) < tol || Math.Abs(b - c) < tol || Math.Abs(a - c) < tol) ? "isósceles" : "escaleno";
            double maior = Math.Max(anguloA, Math.Max(anguloB, anguloC));
            // The largest angle decides the class. Within 1e-7 degrees of 90 it counts as
            // right-angled, so the 3, 4, 5 triangle is classified as "escaleno e retângulo".
            string porAngulos = Math.Abs(maior - 90) < 1e-7 ? "retângulo" : (maior > 90 ? "obtusângulo" : "acutângulo");
            s.Add("Classificação: " + porLados + " e " + porAngulos + ".");
            // Each height is twice the area divided by its base side. For 3, 4 and 5 these are 4,
            // 3 and 2.4.
            s.Add("Alturas: relativa a a = " + F(2 * area / a) + ", relativa a b = " + F(2 * area / b) + ", relativa ao terceiro lado = " + F(2 * area / c));
            s.Add("Raio do círculo inscrito (área ÷ semiperímetro)", area / p, e.U(1));
            // For 3, 4 and 5 the inscribed radius is 6 / 6 = 1 and the circumscribed radius is 60
            // / 24 = 2.5, half the hypotenuse, as expected for a right triangle.
            s.Add("Raio do círculo circunscrito (a × b × c ÷ (4 × área))", a * b * c / (4 * area), e.U(1));
            // The value is 4 when a caller passed its own Saida, which already holds derived
            // lines, and 3 when this method started the result.
            s.LinhasFaladas = existente == null ? 3 : 4;
            return s;
        }

        private static string NomePoligono(int n)
        {
            // The array is indexed directly by the side count, so indices 3 to 12 hold the names
            // of the triangle to the dodecagon.
            string[] nomes = { "", "", "", "triângulo", "quadrado", "pentágono", "hexágono", "heptágono", "octógono", "eneágono", "decágono", "hendecágono", "dodecágono" };
            // Counts below the array length use the array name. 15 and 20 have their own names,
            // and any other count gets generic text. For example, 8 gives "octógono regular (8
            // lados)" and 14 gives "polígono regular de 14 lados".
            if (n < nomes.Length) return nomes[n] + " regular (" + n + " lados)";
            if (n == 15) return "pentadecágono regular (15 lados)";
            if (n == 20) return "icoságono regular (20 lados)";
            return "polígono regular de " + n + " lados";
        }
    }
}
