/*
 * Brings an existing database schema up to date by running a fixed sequence of raw SQL statements.
 * The statements add columns to the codes, products, productOrders, partners, codestmp and orders
 * tables and create the Documents, Partners, ActivityPlaces, codestmp, Regions and TempCodes
 * tables. Each statement runs in its own try with an empty catch, so one that fails, for example
 * because the column or table already exists, is skipped and the next still runs; this lets the
 * method be called again on an already updated database. A log line is written only after its
 * statement succeeds, so the log shows just what this call changed. Finally the Regions table is
 * filled from a fixed list when it has no rows.
 */
using System;
using System.Linq;
using log4net;
using BraroLin.DraleRa.EvtaNix.DataBase.Model.Entities;

namespace BraroLin.DraleRa.EvtaNix.DataBase.Services
{
    /// <summary>
    /// Static and stateless: each call opens its own CsmDatabaseContext and disposes it when the
    /// try block ends.
    /// </summary>
    public static class UpdateService
    {
        /// <summary>
        /// Returns true once the sequence finishes, even when every single statement was skipped.
        /// It logs and returns false only when something outside the inner trys throws, such as
        /// building the context or counting Regions.
        /// </summary>
        public static bool CheckUpdates(ILog log)
        {
            try
            {
                using CsmDatabaseContext database = new CsmDatabaseContext();
                // Each schema change gets its own try so that one failure cannot stop the rest.
                // The empty catch discards the exception, so nothing is logged for a skipped
                // statement.
                try
                {
                    // With default null, existing rows read NULL in the new column; the other
                    // nvarchar columns below declared with default null behave the same way.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN PrintReportId nvarchar default null");
                    // Runs only when the ALTER above succeeded, which means only on the call that
                    // actually adds the column.
                    log.Info("Добавляем поле PrintReportId");
                }
                catch
                {
                }

                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN DropoutReportId nvarchar default null");
                    log.Info("Добавляем поле DropoutReportId");
                }
                catch
                {
                }

                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN AggregationReportId nvarchar default null");
                    log.Info("Добавляем поле AggregationReportId");
                }
                catch
                {
                }

                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN PutReportId nvarchar default null");
                    log.Info("Добавляем поле PutReportId");
                }
                catch
                {
                }

                try
                {
                    // The products columns start here. ProductKmtResult, TradeGtin and Level all
                    // start as NULL on existing rows.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  products ADD COLUMN ProductKmtResult nvarchar default null");
                    log.Info("Добавляем поле ProductKmtResult");
                }
                catch
                {
                }

                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  products ADD COLUMN TradeGtin nvarchar default null");
                    log.Info("Добавляем поле TradeGtin");
                }
                catch
                {
                }

                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  products ADD COLUMN Level nvarchar default null");
                    log.Info("Добавляем поле Level");
                }
                catch
                {
                }

                try
                {
                    // Unlike the nullable columns, Multiplier has default 1, so existing product
                    // rows read 1 after the column is added instead of NULL.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  products ADD COLUMN Multiplier int default 1");
                    log.Info("Добавляем поле Multiplier");
                }
                catch
                {
                }

                try
                {
                    // productOrders gets CisType here and ProductOrderStatus further down; a
                    // failure of one does not affect the other.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  productOrders ADD COLUMN CisType nvarchar default null");
                    log.Info("Добавляем поле cisType");
                }
                catch
                {
                }

                try
                {
                    // ParentMarkingCodeId, ShiftNumber and CodeNumberInShift on codes share their
                    // names with fields of MarkingCodeFilter. CodeNumberInShift is added as an
                    // integer that starts NULL, like the nullable int there.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN ParentMarkingCodeId nvarchar default null");
                    log.Info("Добавляем поле ParentMarkingCodeId");
                }
                catch
                {
                }

                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN ShiftNumber nvarchar default null");
                    log.Info("Добавляем поле ShiftNumber");
                }
                catch
                {
                }

                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN CodeNumberInShift integer default null");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }

                try
                {
                    // Through the column default, existing product orders receive 'ACTIVE' as
                    // their status.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  productOrders ADD COLUMN ProductOrderStatus nvarchar default 'ACTIVE'");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }

                try
                {
                    // Creates Documents with a 128-character text primary key. If the table
                    // already exists, the CREATE throws and the catch moves on, so this definition
                    // applies only to databases that lacked the table.
                    database.Database.ExecuteSqlCommand(
                        "CREATE TABLE Documents( DocumentId nvarchar( 128 ) NOT NULL PRIMARY KEY, CreatedTimestamp nvarchar, CategoryId int NOT NULL, DocumentTypeId int NOT NULL, DocumentInfo nvarchar, DocumentStatus int )");
                    log.Info("Добавляем таблицу Documents");
                }
                catch
                {
                }
                try
                {
                    // TypeId on codes defaults to 0, the same value an unset TypeId has in
                    // MarkingCodeFilter.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN  TypeId integer default 0");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }
                try
                {
                    // Through the column default, existing codes get Weight 1.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN  Weight number default 1");
                    log.Info("Добавляем поле Weight");
                }
                catch
                {
                }
                try
                {
                    // Partners is created before the partners ALTERs that follow. On a database
                    // without the table, those ALTERs would otherwise throw and be skipped until a
                    // later call.
                    database.Database.ExecuteSqlCommand("CREATE TABLE Partners (PartnerId nvarchar (128) NOT NULL PRIMARY KEY, Inn nvarchar, Name nvarchar, MainInfo nvarchar, PartnerTypeId int)");
                    log.Info("Добавляем таблицу Documents");
                }
                catch
                {
                }
                try
                {
                    // The columns and key match the ActivityPlace entity, with FiasId as the
                    // primary key.
                    database.Database.ExecuteSqlCommand("CREATE TABLE ActivityPlaces (FiasId nvarchar (128) NOT NULL PRIMARY KEY, Name nvarchar, Address nvarchar, Kpp nvarchar)");
                    log.Info("Добавляем таблицу ActivityPlaces");
                }
                catch
                {
                }
                try
                {
                    // Phone, Address, Email and Kpp on partners default to the empty string, so
                    // existing partners read '' instead of NULL.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  Phone nvarchar default ''");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }
                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  Address nvarchar default ''");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }
                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  Email nvarchar default ''");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }

                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  Kpp nvarchar(128) default ''");
                    log.Info("Добавляем поле kpp");
                }
                catch
                {
                }

                try
                {
                    // codestmp has a text key MarkingCodeId and columns named like those on codes.
                    // It is created before the two codestmp ALTERs below, which depend on the
                    // table existing.
                    database.Database.ExecuteSqlCommand("CREATE TABLE codestmp ( MarkingCodeId nvarchar (128) NOT NULL PRIMARY KEY, MarkingCode nvarchar, OrderId nvarchar, Gtin nvarchar, PrintReportId nvarchar, DropoutReportId nvarchar, AggregationReportId nvarchar, PutReportId nvarchar, ParentMarkingCodeId nvarchar, ShiftNumber nvarchar, CodeNumberInShift int, StatusId int, TypeId int)");
                    log.Info("Добавляем таблицу Codes_tmp");
                }
                catch
                {
                }
                try
                {
                    // PrintedTimestamp and UpdId are added to codes here, and to codestmp just
                    // below, both defaulting to the empty string.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN  PrintedTimestamp nvarchar default ''");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }
                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codes ADD COLUMN  UpdId nvarchar default ''");
                    log.Info("Добавляем поле UpdId");
                }
                catch
                {
                }
                try
                {
                    // Because codestmp can have been created moments earlier in this same call,
                    // these ALTERs can apply on that same run.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codestmp ADD COLUMN  PrintedTimestamp nvarchar default ''");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }
                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  codestmp ADD COLUMN  UpdId nvarchar default ''");
                    log.Info("Добавляем поле CodeNumberInShift");
                }
                catch
                {
                }
                try
                {
                    // These partners columns default to the empty string, except TypeId, which
                    // defaults to 0.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  EdoId nvarchar default ''");
                    log.Info("Добавляем поле EdoId");
                }
                catch
                {
                }
                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  FullAddress nvarchar default ''");
                    log.Info("Добавляем поле FullAddress");
                }
                catch
                {
                }
                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  SurName nvarchar default ''");
                    log.Info("Добавляем поле FullAddress");
                }
                catch
                {
                }
                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  SecondName nvarchar default ''");
                    log.Info("Добавляем поле FullAddress");
                }
                catch
                {
                }
                try
                {
                    database.Database.ExecuteSqlCommand("ALTER TABLE  partners ADD COLUMN  TypeId integer default 0");
                    log.Info("Добавляем поле FullAddress");
                }
                catch
                {
                }
                try
                {
                    // Through the column default, existing orders get PaymentMethodType 2.
                    database.Database.ExecuteSqlCommand("ALTER TABLE  orders ADD COLUMN  PaymentMethodType integer default 2");
                    log.Info("Добавляем поле PaymentMethodType");
                }
                catch
                {
                }
                try
                {
                    // Regions must exist before the count below. If it is still missing after this
                    // step, the Count call throws into the outer catch and the method returns
                    // false.
                    database.Database.ExecuteSqlCommand("CREATE TABLE Regions ( Id int NOT NULL PRIMARY KEY, Name nvarchar, AltName nvarchar )");
                    log.Info("Добавляем таблицу regions");
                }
                catch
                {
                }
                try
                {
                    // TempCodes holds only a text MarkingCode primary key, so the same code value
                    // cannot be stored twice.
                    database.Database.ExecuteSqlCommand("CREATE TABLE TempCodes ( MarkingCode nvarchar (128) NOT NULL PRIMARY KEY)");
                    log.Info("Добавляем таблицу TempCodes");
                }
                catch
                {
                }

                // Seeding runs only when Regions is empty, so a later call does not insert the
                // list a second time.
                if (database.Regions.Count() == 0)
                {
                    try
                    {
                        // All rows go into one multi-row INSERT. If it fails, the catch swallows
                        // the error, the table stays empty, and the next call tries again.
                        string insertSql = "INSERT INTO regions (name,id,AltName)  VALUES";
                        // Each tuple gives name, Id and AltName in the column order named in the
                        // INSERT, not in the table's declared order.
                        insertSql += "(\"Респ Адыгея\",1,\"Adygeya Republic\"),";
                        insertSql += "(\"Респ Башкортостан\",2,\"Bashkortostan Republic\"),";
                        insertSql += "(\"Респ Бурятия\",3,\"Buryatiya Republic\"),";
                        insertSql += "(\"Респ Алтай\",4,\"Altai\"),";
                        insertSql += "(\"Респ Дагестан\",5,\"Dagestan\"),";
                        insertSql += "(\"Респ Ингушетия\",6,\"Ingushetiya Republic\"),";
                        insertSql += "(\"Респ Кабардино-Балкарская\",7,\"Kabardino-Balkariya Republic\"),";
                        insertSql += "(\"Респ Калмыкия\",8,\"Kalmykiya Republic\"),";
                        insertSql += "(\"Респ Карачаево-Черкесская\",9,\"Karachayevo-Cherkesiya Republic\"),";
                        insertSql += "(\"Респ Карелия\",10,\"Karelia\"),";
                        insertSql += "(\"Респ Коми\",11,\"Komi\"),";
                        insertSql += "(\"Респ Марий Эл\",12,\"Mariy-El Republic\"),";
                        insertSql += "(\"Респ Мордовия\",13,\"Mordoviya Republic\"),";
                        insertSql += "(\"Респ Саха /Якутия/\",14,\"Sakha\"),";
                        insertSql += "(\"Респ Северная Осетия - Алания\",15,\"North Ossetia\"),";
                        insertSql += "(\"Респ Татарстан\",16,\"Tatarstan Republic\"),";
                        insertSql += "(\"Респ Тыва\",17,\"Republic of Tyva\"),";
                        insertSql += "(\"Респ Удмуртская\",18,\"Udmurtiya Republic\"),";
                        insertSql += "(\"Респ Хакасия\",19,\"Khakasiya Republic\"),";
                        insertSql += "(\"Респ Чеченская\",20,\"Chechnya\"),";
                        insertSql += "(\"Чувашская Республика - Чувашия\",21,\"Chuvashia\"),";
                        insertSql += "(\"Алтайский край\",22,\"Altai Krai\"),";
                        insertSql += "(\"Краснодарский край\",23,\"Krasnodarskiy\"),";
                        insertSql += "(\"Красноярский край\",24,\"Krasnoyarskiy\"),";
                        insertSql += "(\"Приморский край\",25,\"Primorskiy (Maritime) Kray\"),";
                        insertSql += "(\"Ставропольский край\",26,\"Stavropol Kray\"),";
                        insertSql += "(\"Хабаровский край\",27,\"Khabarovsk\"),";
                        insertSql += "(\"Амурская обл\",28,\"Amur Oblast\"),";
                        insertSql += "(\"Архангельская обл\",29,\"Arkhangelskaya\"),";
                        insertSql += "(\"Астраханская обл\",30,\"Astrakhan\"),";
                        insertSql += "(\"Белгородская обл\",31,\"Belgorod Oblast\"),";
                        insertSql += "(\"Брянская обл\",32,\"Bryansk Oblast\"),";
                        insertSql += "(\"Владимирская обл\",33,\"Vladimir\"),";
                        insertSql += "(\"Волгоградская обл\",34,\"Volgograd Oblast\"),";
                        insertSql += "(\"Вологодская обл\",35,\"Vologda\"),";
                        insertSql += "(\"Воронежская обл\",36,\"Voronezj\"),";
                        insertSql += "(\"Ивановская обл\",37,\"Ivanovo\"),";
                        insertSql += "(\"Иркутская обл\",38,\"Irkutsk Oblast\"),";
                        insertSql += "(\"Калининградская обл\",39,\"Kaliningrad\"),";
                        insertSql += "(\"Калужская обл\",40,\"Kaluga\"),";
                        insertSql += "(\"Камчатский край\",41,\"Kamchatka\"),";
                        insertSql += "(\"Кемеровская область - Кузбасс\",42,\"Kemerovo Oblast\"),";
                        insertSql += "(\"Кировская обл\",43,\"Kirov\"),";
                        insertSql += "(\"Костромская обл\",44,\"Kostroma Oblast\"),";
                        insertSql += "(\"Курганская обл\",45,\"Kurgan Oblast\"),";
                        insertSql += "(\"Курская обл\",46,\"Kursk\"),";
                        insertSql += "(\"Ленинградская обл\",47,\"Leningradskaya Oblast\"),";
                        insertSql += "(\"Липецкая обл\",48,\"Lipetsk Oblast\"),";
                        insertSql += "(\"Магаданская обл\",49,\"Magadan Oblast\"),";
                        insertSql += "(\"Московская обл\",50,\"Moscow Oblast\"),";
                        insertSql += "(\"Мурманская обл\",51,\"Murmansk\"),";
                        insertSql += "(\"Нижегородская обл\",52,\"Nizhny Novgorod Oblast\"),";
                        insertSql += "(\"Новгородская обл\",53,\"Novgorod Oblast\"),";
                        insertSql += "(\"Новосибирская обл\",54,\"Novosibirsk Oblast\"),";
                        insertSql += "(\"Омская обл\",55,\"Omsk\"),";
                        insertSql += "(\"Оренбургская обл\",56,\"Orenburg Oblast\"),";
                        insertSql += "(\"Орловская обл\",57,\"Orel Oblast\"),";
                        insertSql += "(\"Пензенская обл\",58,\"Penza\"),";
                        insertSql += "(\"Пермский край\",59,\"Perm\"),";
                        insertSql += "(\"Псковская обл\",60,\"Pskov Oblast\"),";
                        insertSql += "(\"Ростовская обл\",61,\"Rostov\"),";
                        insertSql += "(\"Рязанская обл\",62,\"Ryazan Oblast\"),";
                        insertSql += "(\"Самарская обл\",63,\"Samara Oblast\"),";
                        insertSql += "(\"Саратовская обл\",64,\"Saratovskaya Oblast\"),";
                        insertSql += "(\"Сахалинская обл\",65,\"Sakhalin Oblast\"),";
                        insertSql += "(\"Свердловская обл\",66,\"Sverdlovsk\"),";
                        insertSql += "(\"Смоленская обл\",67,\"Smolensk\"),";
                        insertSql += "(\"Тамбовская обл\",68,\"Tambov\"),";
                        insertSql += "(\"Тверская обл\",69,\"Tver Oblast\"),";
                        insertSql += "(\"Томская обл\",70,\"Tomsk Oblast\"),";
                        insertSql += "(\"Тульская обл\",71,\"Tula\"),";
                        insertSql += "(\"Тюменская обл\",72,\"Tyumen Oblast\"),";
                        insertSql += "(\"Ульяновская обл\",73,\"Ulyanovsk\"),";
                        insertSql += "(\"Челябинская обл\",74,\"Chelyabinsk\"),";
                        insertSql += "(\"Забайкальский край\",75,\"Transbaikal Territory\"),";
                        insertSql += "(\"Ярославская обл\",76,\"Jaroslavl\"),";
                        insertSql += "(\"г Москва\",77,\"Moscow\"),";
                        insertSql += "(\"г Санкт-Петербург\",78,\"St.-Petersburg\"),";
                        insertSql += "(\"Еврейская Аобл\",79,\"Jewish Autonomous Oblast\"),";
                        // Ids are not contiguous: after 79 the list continues with 83, 86, 87, 89,
                        // 91, 92 and 99, so Id cannot be used as a dense index.
                        insertSql += "(\"Ненецкий АО\",83,\"Nenets\"),";
                        insertSql += "(\"Ханты-Мансийский Автономный округ - Югра АО\",86,\"Khanty-Mansia\"),";
                        insertSql += "(\"Чукотский АО\",87,\"Chukotka\"),";
                        insertSql += "(\"Ямало-Ненецкий АО\",89,\"Yamalo-Nenets\"),";
                        insertSql += "(\"Респ Крым\",91,\"Crimea\"),";
                        insertSql += "(\"г Севастополь\",92,\"Sevastopol City\"),";
                        // The last tuple ends the statement with a semicolon instead of a trailing
                        // comma.
                        insertSql += "(\"г Байконур\",99,\"Baikonur\");";
                        // Runs the whole list as one command outside the change tracker, so
                        // nothing needs to be saved afterwards.
                        database.Database.ExecuteSqlCommand(insertSql);

                    }
                    catch (Exception)
                    {
                    }
                }

                // Reached whether or not the individual schema statements succeeded.
                return true;
            }
            catch (Exception ex)
            {
                // Only failures outside the inner blocks arrive here, and they are logged with the
                // exception attached.
                log.Error("Ошибка проверки схемы БД", ex);
                return false;
            }
        }
    }
}
