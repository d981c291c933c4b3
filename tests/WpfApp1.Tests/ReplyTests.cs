/*
 * Checks that sample replies from the news feed and the characters endpoint deserialize into
 * NewsItem and ApiResponse with the lowercase field names the app reads. The news case uses
 * JavaScriptSerializer, while the characters case uses Json.NET, as PlayerPanel does.
 */
using System;
using System.Web.Script.Serialization;
using Newtonsoft.Json;
using WpfApp1;
using WpfApp1.Models;
using Xunit;

namespace WpfApp1.Tests
{
    public class ReplyTests
    {
        [Fact]
        public void NewsFeed_DeserializesAsLoadNewsAsyncReadsIt()
        {
            // The second item carries an empty image string, so the test also covers a blank
            // image. published_at is sent as date and time separated by a space, with no zone.
            const string json = @"[
                {""title"":""Evento"",""summary"":""Fim de semana"",""image"":""https://news.example/a.png"",""url"":""https://news.example/1"",""published_at"":""2025-10-01 12:30:00""},
                {""title"":""Manutenção"",""summary"":""Servidor"",""image"":"""",""url"":""https://news.example/2"",""published_at"":""2025-09-28 08:00:00""}
            ]";

            var list = new JavaScriptSerializer().Deserialize<NewsItem[]>(json);

            Assert.Equal(2, list.Length);
            Assert.Equal("Evento", list[0].title);
            Assert.Equal("https://news.example/1", list[0].url);
            // DateTime equality compares ticks and ignores Kind, so only the wall-clock value is
            // checked here.
            Assert.Equal(new DateTime(2025, 10, 1, 12, 30, 0), list[0].published_at);
            Assert.Equal("Manutenção", list[1].title);
            Assert.Equal("https://news.example/2", list[1].url);
            Assert.Equal(new DateTime(2025, 9, 28, 8, 0, 0), list[1].published_at);
        }

        [Fact]
        public void CharactersReply_DeserializesAsPlayerPanelReadsIt()
        {
            // status appears both at the top level and inside each character, so the test confirms
            // the two map to separate properties, and level arrives as a JSON number.
            const string json = @"{""status"":""ok"",""personagens"":[
                {""nome"":""Aria"",""level"":57,""classe"":""Maga"",""servidor"":""Oblivion"",""status"":""online""},
                {""nome"":""Brum"",""level"":12,""classe"":""Guerreiro"",""servidor"":""Eternum"",""status"":""offline""}
            ]}";

            var resp = JsonConvert.DeserializeObject<ApiResponse>(json);

            Assert.Equal("ok", resp.status);
            Assert.Equal(2, resp.personagens.Count);
            var p = resp.personagens[0];
            // Comparing tuples checks all five fields in one assertion, and a failure shows the
            // whole tuple.
            Assert.Equal(("Aria", 57, "Maga", "Oblivion", "online"), (p.nome, p.level, p.classe, p.servidor, p.status));
            p = resp.personagens[1];
            Assert.Equal(("Brum", 12, "Guerreiro", "Eternum", "offline"), (p.nome, p.level, p.classe, p.servidor, p.status));
        }
    }
}
