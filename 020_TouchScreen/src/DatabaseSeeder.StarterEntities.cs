/*
 * Builds two fixed sets of Entity records once, when the type is first used, and publishes them
 * through StandardEntities and AlternateEntities. Every record is filled in by object
 * initializers, and its Type, Name and Icon text comes from StringDecoder.Decode called with
 * integer arguments. The entities link to one another by number: ParentEntityId holds either an Id
 * of another entry in the same array or a value equal to another entry's EntityId. X and Y place
 * an entry inside its parent, Width and Height give a size, and Order ranks entries that share a
 * Type argument. Nothing else in this part reads the arrays after they are assigned.
 */
using Warehouse.TouchScreen;

internal partial class DatabaseSeeder {
    /// <summary>
    /// A static constructor runs at most once, before the first static member of the class is used
    /// or the first instance is created, so both arrays are ready before any other code can read
    /// them. If StringDecoder.Decode or any initializer throws here, the runtime wraps the error in
    /// a TypeInitializationException, and every later use of DatabaseSeeder fails the same way for
    /// the life of the process.
    /// </summary>
    static DatabaseSeeder() 
    {
        // The five entries use five distinct Decode arguments. The larger array below reuses each
        // of these arguments on many of its own records, so each base entry shows which fields go
        // with that argument: size only, position and size, Order only, grid size only, or grid
        // position only.
        Entity[] baseEntities = new Entity[]
        {
            new Entity
            {
                // Only Id 1 and Id 4 set EntityId to -1; the other three base entries set EntityId
                // to 1, which equals Id 1's Id. Id 1 has Width and Height of 2000 by 2000, and Id
                // 2 sits inside it at X 100, Y 60 with a 100 by 60 size.
                Id = 1,
                EntityId = -1,
                Type = StringDecoder.Decode(-56720096),
                Width = 2000,
                Height = 2000
            },
            new Entity
            {
                Id = 2,
                EntityId = 1,
                Type = StringDecoder.Decode(-56719534),
                X = 100,
                Y = 60,
                Width = 100,
                Height = 60
            },
            new Entity
            {
                Id = 3,
                EntityId = 1,
                Type = StringDecoder.Decode(-56720076),
                Order = 0
            },
            new Entity
            {
                Id = 4,
                EntityId = -1,
                Type = StringDecoder.Decode(-56720123),
                Width = 5,
                Height = 6
            },
            new Entity
            {
                Id = 5,
                EntityId = 1,
                Type = StringDecoder.Decode(-56720107),
                X = 0,
                Y = 0
            }
        };
        // The same array instance is stored, so anything that changes an element through
        // StandardEntities changes the records built above.
        StandardEntities = baseEntities;

         // Ids run upward from 1216 to 1494. The first five entries share a Decode argument with
         // base Id 1 and give sizes as sums, for example 200+60 by 240+80, which is 260 by 320.
         // Their ParentEntityId values 2, 9, 60 and 59 equal the EntityId values of entries 1221
         // to 1224, and the positioned entries that follow name those same four numbers as
         // parents. From 1286 onward, ParentEntityId instead holds Ids from this array, such as
         // 1286 to 1295. Entries under 1289 carry ColorSetting(248, 190, 3), entries under 1288
         // carry ColorSetting(167, 15, 17), and the rest set no Color. Child X and Y stay within
         // the Width and Height of the size entry that names the same parent: 1297 gives 6 by 6
         // for 1289, and 1289's children use X and Y from 0 to 5.
         var entities = new Entity[]
         {
            new Entity
            { Id = 1216, EntityId = -1, Type = StringDecoder.Decode(-56720096), ParentEntityId = 2, Width = 200+60, Height = 240 + 80 },
            new Entity
            { Id = 1217, EntityId = -1, Type = StringDecoder.Decode(-56720096), ParentEntityId = 9, Width =  800+300, Height = 200 + 500 },
            new Entity
            { Id = 1218, EntityId = -1, Type = StringDecoder.Decode(-56720096), ParentEntityId = 60, Width = 500+80, Height = 720 },
            new Entity
            { Id = 1219, EntityId = -1, Type = StringDecoder.Decode(-56720096), ParentEntityId = 59, Width = 540, Height = 560 },
            new Entity
            { Id = 1220, EntityId = -1, Type = StringDecoder.Decode(-56720096), Width = 180, Height = 120 },
            new Entity
            { Id = 1221, EntityId = 2, Type = StringDecoder.Decode(-56719453), X = 50, Y = 50, Width = 130, Height = 70 },
            new Entity
            { Id = 1222, EntityId = 9, Type = StringDecoder.Decode(-56719453), ParentEntityId = 2, X = 80, Y = 240, Width = 220, Height = 80 },
            new Entity
            { Id = 1223, EntityId = 59, Type = StringDecoder.Decode(-56719453), ParentEntityId = 2, X = 80, Y = 140, Width = 220, Height = 80 },
            new Entity
            { Id = 1224, EntityId = 60, Type = StringDecoder.Decode(-56719453), ParentEntityId = 2, X = 80, Y = 40, Width = 220, Height = 80 },
            new Entity
            { Id = 1225, EntityId = 38, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 260+100, Y = 120, Width = 100, Height = 60 },
            new Entity
            { Id = 1226, EntityId = 34, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 100+100, Y = 300, Width = 100, Height = 60 },
            new Entity
            { Id = 1227, EntityId = 35, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 100+100, Y = 390, Width = 100, Height = 60 },
            new Entity
            { Id = 1228, EntityId = 36, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 100+100, Y = 480, Width = 100, Height = 60 },
            new Entity
            { Id = 1229, EntityId = 37, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 260+100, Y = 30, Width = 100, Height = 60 },
            new Entity
            { Id = 1230, EntityId = 39, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 260+100, Y = 210, Width = 100, Height = 60 },
            new Entity
            { Id = 1231, EntityId = 44, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 780+100, Y = 290, Width = 100, Height = 60 },
            new Entity
            { Id = 1232, EntityId = 45, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 780+100, Y = 380, Width = 100, Height = 60 },
            new Entity
            { Id = 1233, EntityId = 46, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 780+100, Y = 470, Width = 100, Height = 60 },
            new Entity
            { Id = 1234, EntityId = 43, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 780+100, Y = 200, Width = 100, Height = 60 },
            new Entity
            { Id = 1235, EntityId = 40, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 260+100, Y = 300, Width = 100, Height = 60 },
            new Entity
            { Id = 1236, EntityId = 41, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 260+100, Y = 390, Width = 100, Height = 60 },
            new Entity
            { Id = 1237, EntityId = 42, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 780+100, Y = 110, Width = 100, Height = 60 },
            new Entity
            { Id = 1238, EntityId = 7, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 30, Y = 390, Width = 100, Height = 60 },
            new Entity
            { Id = 1239, EntityId = 8, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 30, Y = 480, Width = 100, Height = 60 },
            new Entity { Id = 1240, EntityId = 26, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 550, Y = 30, Width = 120, Height = 60 },
            new Entity
            { Id = 1241, EntityId = 6, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 30, Y = 300, Width = 100, Height = 60 },
            new Entity
            { Id = 1242, EntityId = 3, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 30, Y = 30, Width = 100, Height = 60 },
            new Entity
            { Id = 1243, EntityId = 4, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 30, Y = 120, Width = 100, Height = 60 },
            new Entity
            { Id = 1244, EntityId = 5, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 30, Y = 210, Width = 100, Height = 60 },
            new Entity
            { Id = 1245, EntityId = 31, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 200, Y = 30, Width = 100, Height = 60 },
            new Entity
            { Id = 1246, EntityId = 32, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 200, Y = 120, Width = 100, Height = 60 },
            new Entity
            { Id = 1247, EntityId = 33, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 200, Y = 210, Width = 100, Height = 60 },
            new Entity
            { Id = 1248, EntityId = 30, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 30, Y = 660, Width = 100, Height = 60 },
            new Entity { Id = 1249, EntityId = 27, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 710, Y = 30, Width = 120, Height = 60 },
            new Entity { Id = 1250, EntityId = 28, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 780+100, Y = 30, Width = 100, Height = 60 },
            new Entity
            { Id = 1251, EntityId = 29, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 30, Y = 570, Width = 100, Height = 60 },
            new Entity
            { Id = 1252, EntityId = 70, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X = 110+80, Y = 30, Width = 80, Height = 100 },
            new Entity
            { Id = 1253, EntityId = 71, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X = 260+80, Y =  30, Width = 80, Height = 100 },
            new Entity
            { Id = 1254, EntityId = 72, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X = 410+80, Y =  30, Width = 80, Height = 100 },
            new Entity
            { Id = 1255, EntityId = 69, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X = 40, Y =  30, Width = 80, Height = 100 },
            new Entity
            { Id = 1256, EntityId = 86, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 420, Y = 210, Width = 100, Height = 60 },
            new Entity
            { Id = 1257, EntityId = 87, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 420, Y = 300, Width = 100, Height = 60 },
            new Entity
            { Id = 1258, EntityId = 88, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 420, Y = 390, Width = 100, Height = 60 },
            new Entity
            { Id = 1259, EntityId = 73, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X =  40, Y = 180, Width = 80, Height = 100 },
            new Entity
            { Id = 1260, EntityId = 78, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X =  40, Y = 550, Width = 80, Height = 160 },
            new Entity
            { Id = 1261, EntityId = 79, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X = 290, Y = 620, Width = 210, Height = 90 },
            new Entity
            { Id = 1262, EntityId = 77, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X =  40, Y = 350, Width = 80, Height = 160 },
            new Entity
            { Id = 1263, EntityId = 74, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X = 110+80, Y = 180, Width = 80, Height = 100 },
            new Entity
            { Id = 1264, EntityId = 75, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X = 260+80, Y = 180, Width = 80, Height = 100 },
            new Entity
            { Id = 1265, EntityId = 76, Type = StringDecoder.Decode(-56719534), ParentEntityId = 60, X = 410+80, Y = 180, Width = 80, Height = 100 },
            new Entity
            { Id = 1266, EntityId = 85, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 260+160, Y = 120, Width = 100, Height = 60 },
            new Entity
            { Id = 1267, EntityId = 51, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 790+230, Y = 380, Width = 100, Height = 60 },
            new Entity
            { Id = 1268, EntityId = 52, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 790+230, Y = 470, Width = 100, Height = 60 },
            new Entity
            { Id = 1269, EntityId = 53, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 790+230, Y = 610, Width = 100, Height = 110 },
            new Entity
            { Id = 1270, EntityId = 50, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 790+230, Y = 290, Width = 100, Height = 60 },
            new Entity
            { Id = 1271, EntityId = 47, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 790+230, Y = 030, Width = 100, Height = 60 },
            new Entity
            { Id = 1272, EntityId = 48, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 790+230, Y = 110, Width = 100, Height = 60 },
            new Entity
            { Id = 1273, EntityId = 49, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 790+230, Y = 200, Width = 100, Height = 60 },
            new Entity
            { Id = 1274, EntityId = 57, Type = StringDecoder.Decode(-56719534), ParentEntityId = 9, X = 260+100, Y = 480, Width = 100, Height = 60 },
            new Entity
            { Id = 1275, EntityId = 82, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 30, Y = 120, Width = 100, Height = 60 },
            new Entity
            { Id = 1276, EntityId = 83, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 30, Y = 30, Width = 100, Height = 60 },
            new Entity
            { Id = 1277, EntityId = 84, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 350+70, Y = 30, Width = 100, Height = 60 },
            new Entity
            { Id = 1278, EntityId = 81, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 30, Y = 210, Width = 100, Height = 60 },
            new Entity
            { Id = 1279, EntityId = 67, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 30, Y = 480, Width = 100, Height = 60 },
            new Entity
            { Id = 1280, EntityId = 68, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 30, Y = 390, Width = 100, Height = 60 },
            new Entity
            { Id = 1281, EntityId = 80, Type = StringDecoder.Decode(-56719534), ParentEntityId = 59, X = 30, Y = 300, Width = 100, Height = 60 },
            new Entity { Id = 1282, EntityId = 309, Type = StringDecoder.Decode(-56720076), Order = 1 },
            new Entity { Id = 1283, EntityId = 308, Type = StringDecoder.Decode(-56720076), Order = 3 },
            new Entity { Id = 1284, EntityId = 307, Type = StringDecoder.Decode(-56720076), Order = 0 },
            new Entity { Id = 1285, EntityId = 310, Type = StringDecoder.Decode(-56720076), Order = 2 },
            new Entity { Id = 1286, EntityId = -1, Type = StringDecoder.Decode(-56720030), Name = StringDecoder.Decode(-56720014), X = 3, Y = 0 },
            new Entity { Id = 1287, EntityId = -1, Type = StringDecoder.Decode(-56720030), Name = StringDecoder.Decode(-56720062), X = 2, Y = 1},
            new Entity { Id = 1288, EntityId = -1, Type = StringDecoder.Decode(-56720030), Name = StringDecoder.Decode(-56720051), X = 1, Y = 1 },
            new Entity { Id = 1289, EntityId = -1, Type = StringDecoder.Decode(-56720030), Name = StringDecoder.Decode(-56719967), X = 0, Y = 0 },
            new Entity { Id = 1290, EntityId = -1, Type = StringDecoder.Decode(-56720030), Name = StringDecoder.Decode(-56719954), X = 1, Y = 0 },
            new Entity { Id = 1291, EntityId = -1, Type = StringDecoder.Decode(-56720030), Name = StringDecoder.Decode(-56719944), X = 0, Y = 1 },
            new Entity { Id = 1292, EntityId = -1, Type = StringDecoder.Decode(-56720030), Name = StringDecoder.Decode(-56719985), X = 2, Y = 0 },
            new Entity { Id = 1293, EntityId = -1, Type = StringDecoder.Decode(-56720030), ParentEntityId = 1286, Name = StringDecoder.Decode(-56719980), X = 0, Y = 0 },
            new Entity { Id = 1294, EntityId = -1, Type = StringDecoder.Decode(-56720030), ParentEntityId = 1286, Name = StringDecoder.Decode(-56719898), X = 1, Y = 0 },
            new Entity { Id = 1295, EntityId = -1, Type = StringDecoder.Decode(-56720030), ParentEntityId = 1286, Name = StringDecoder.Decode(-56719892), X = 2, Y = 0 },
            new Entity { Id = 1296, EntityId = -1, Type = StringDecoder.Decode(-56720123), Width = 4, Height = 3 },
            new Entity { Id = 1297, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1289, Width = 6, Height = 6 },
            new Entity { Id = 1298, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1290, Width = 5, Height = 4 },
            new Entity { Id = 1299, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1286, Width = 3, Height = 2 },
            new Entity { Id = 1300, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1287, Width = 5, Height = 3 },
            new Entity { Id = 1301, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1288, Width = 5, Height = 3 },
            new Entity { Id = 1302, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1293, Width = 5, Height = 5 },
            new Entity { Id = 1303, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1294, Width = 3, Height = 2 },
            new Entity { Id = 1304, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1292, Width = 5, Height = 6 },
            new Entity { Id = 1305, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1291, Width = 5, Height = 5 },
            new Entity { Id = 1306, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1295, Width = 6, Height = 6 },
            new Entity { Id = 1307, EntityId = -1, Type = StringDecoder.Decode(-56720123), ParentEntityId = 1290, Width = 5, Height = 6 },
            new Entity { Id = 1308, EntityId = 120, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 0, Y = 4, Icon = StringDecoder.Decode(-56719880), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1309, EntityId = 116, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 2, Y = 3, Icon = StringDecoder.Decode(-56719906), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1310, EntityId = 121, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 1, Y = 4, Icon = StringDecoder.Decode(-56718841), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1311, EntityId = 78, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 2, Y = 2, Icon = StringDecoder.Decode(-56718741), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1312, EntityId = 117, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 3, Y = 3, Icon = StringDecoder.Decode(-56718767), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1313, EntityId = 36, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 1, Y = 3, Icon = StringDecoder.Decode(-56718666), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1314, EntityId = 118, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 4, Y = 3, Icon = StringDecoder.Decode(-56718696), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1315, EntityId = 119, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 5, Y = 3, Icon = StringDecoder.Decode(-56718594), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1316, EntityId = 35, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 0, Y = 3, Icon = StringDecoder.Decode(-56718560), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1317, EntityId = 122, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 2, Y = 4, Icon = StringDecoder.Decode(-56718585), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1318, EntityId = 79, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 3, Y = 2, Icon = StringDecoder.Decode(-56718491), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1319, EntityId = 80, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 4, Y = 2, Icon = StringDecoder.Decode(-56718512), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1320, EntityId = 123, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 3, Y = 4, Icon = StringDecoder.Decode(-56718401), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1321, EntityId = 125, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 5, Y = 4, Icon = StringDecoder.Decode(-56718365), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1322, EntityId = 126, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 4, Y = 4, Icon = StringDecoder.Decode(-56718399), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1323, EntityId = 34, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 5, Y = 2, Icon = StringDecoder.Decode(-56719328), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1324, EntityId = 5, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 1, Y = 0, Icon = StringDecoder.Decode(-56719359), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1325, EntityId = 4, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 0, Y = 0, Icon = StringDecoder.Decode(-56719259), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1326, EntityId = 217, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 2, Y = 4, Icon = StringDecoder.Decode(-56719292) },
            new Entity { Id = 1327, EntityId = 8, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 4, Y = 0, Icon = StringDecoder.Decode(-56719185), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1328, EntityId = 7, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 3, Y = 0, Icon = StringDecoder.Decode(-56719219), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1329, EntityId = 6, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 2, Y = 0, Icon = StringDecoder.Decode(-56719118), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1330, EntityId = 213, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 3, Y = 3, Icon = StringDecoder.Decode(-56719149) },
            new Entity { Id = 1331, EntityId = 212, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 2, Y = 3, Icon = StringDecoder.Decode(-56719055) },
            new Entity { Id = 1332, EntityId = 211, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 1, Y = 3, Icon = StringDecoder.Decode(-56719083) },
            new Entity { Id = 1333, EntityId = 216, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 1, Y = 4, Icon = StringDecoder.Decode(-56719038) },
            new Entity { Id = 1334, EntityId = 215, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 0, Y = 4, Icon = StringDecoder.Decode(-56718943) },
            new Entity { Id = 1335, EntityId = 214, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 4, Y = 3, Icon = StringDecoder.Decode(-56718968) },
            new Entity { Id = 1336, EntityId = 30, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 1, Y = 2, Icon = StringDecoder.Decode(-56718868), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1337, EntityId = 27, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 0, Y = 2, Icon = StringDecoder.Decode(-56718894), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1338, EntityId = 19, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 5, Y = 1, Icon = StringDecoder.Decode(-56717770), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1339, EntityId = 33, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 4, Y = 2, Icon = StringDecoder.Decode(-56717797), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1340, EntityId = 32, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 3, Y = 2, Icon = StringDecoder.Decode(-56717702), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1341, EntityId = 31, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 2, Y = 2, Icon = StringDecoder.Decode(-56717731), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1342, EntityId = 11, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 1, Y = 1, Icon = StringDecoder.Decode(-56717635), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1343, EntityId = 10, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 0, Y = 1, Icon = StringDecoder.Decode(-56717593), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1344, EntityId = 9, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 5, Y = 0, Icon = StringDecoder.Decode(-56717625), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1345, EntityId = 14, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 4, Y = 1, Icon = StringDecoder.Decode(-56717525), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1346, EntityId = 13, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 3, Y = 1, Icon = StringDecoder.Decode(-56717558), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1347, EntityId = 12, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 2, Y = 1, Icon = StringDecoder.Decode(-56717457), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1348, EntityId = 77, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 1, Y = 2, Icon = StringDecoder.Decode(-56717481), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1349, EntityId = 143, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 4, Y = 1, Icon = StringDecoder.Decode(-56717434) },
            new Entity { Id = 1350, EntityId = 144, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 0, Y = 2, Icon = StringDecoder.Decode(-56717333) },
            new Entity { Id = 1351, EntityId = 145, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 1, Y = 2, Icon = StringDecoder.Decode(-56717364) },
            new Entity { Id = 1352, EntityId = 140, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 1, Y = 1, Icon = StringDecoder.Decode(-56718285) },
            new Entity { Id = 1353, EntityId = 141, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 2, Y = 1, Icon = StringDecoder.Decode(-56718313) },
            new Entity { Id = 1354, EntityId = 142, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 3, Y = 1, Icon = StringDecoder.Decode(-56718220) },
            new Entity { Id = 1355, EntityId = 149, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 0, Y = 3, Icon = StringDecoder.Decode(-56718241) },
            new Entity { Id = 1356, EntityId = 150, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 1, Y = 3, Icon = StringDecoder.Decode(-56718147) },
            new Entity { Id = 1357, EntityId = 151, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 2, Y = 3, Icon = StringDecoder.Decode(-56718111) },
            new Entity { Id = 1358, EntityId = 146, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 2, Y = 2, Icon = StringDecoder.Decode(-56718130) },
            new Entity { Id = 1359, EntityId = 147, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 3, Y = 2, Icon = StringDecoder.Decode(-56718035) },
            new Entity { Id = 1360, EntityId = 148, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 4, Y = 2, Icon = StringDecoder.Decode(-56718059) },
            new Entity { Id = 1361, EntityId = 3, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1289, X = 0, Y = 5, Icon = StringDecoder.Decode(-56717954), Color = new Warehouse.Business.ColorSetting(248, 190, 3) },
            new Entity { Id = 1362, EntityId = 224, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 1, Y = 1, Icon = StringDecoder.Decode(-56717986) },
            new Entity { Id = 1363, EntityId = 137, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 3, Y = 0, Icon = StringDecoder.Decode(-56717945) },
            new Entity { Id = 1364, EntityId = 138, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 4, Y = 0, Icon = StringDecoder.Decode(-56717851) },
            new Entity { Id = 1365, EntityId = 139, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 0, Y = 1, Icon = StringDecoder.Decode(-56717882) },
            new Entity { Id = 1366, EntityId = 134, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 0, Y = 0, Icon = StringDecoder.Decode(-56708565) },
            new Entity { Id = 1367, EntityId = 135, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 1, Y = 0, Icon = StringDecoder.Decode(-56708599) },
            new Entity { Id = 1368, EntityId = 136, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 2, Y = 0, Icon = StringDecoder.Decode(-56708493) },
            new Entity { Id = 1369, EntityId = 152, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1290, X = 3, Y = 3, Icon = StringDecoder.Decode(-56708528) },
            new Entity { Id = 1370, EntityId = 88, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 2, Y = 0, Icon = StringDecoder.Decode(-56708428), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1371, EntityId = 89, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 3, Y = 0, Icon = StringDecoder.Decode(-56708377), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1372, EntityId = 90, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 4, Y = 0, Icon = StringDecoder.Decode(-56708405), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1373, EntityId = 75, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 2, Y = 2, Icon = StringDecoder.Decode(-56708310) },
            new Entity { Id = 1374, EntityId = 86, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 0, Y = 0, Icon = StringDecoder.Decode(-56708348), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1375, EntityId = 87, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 1, Y = 0, Icon = StringDecoder.Decode(-56708246), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1376, EntityId = 84, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 3, Y = 1, Icon = StringDecoder.Decode(-56708268), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1377, EntityId = 85, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 4, Y = 1, Icon = StringDecoder.Decode(-56708162), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1378, EntityId = 76, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 0, Y = 2, Icon = StringDecoder.Decode(-56708121), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1379, EntityId = 81, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 0, Y = 1, Icon = StringDecoder.Decode(-56708149), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1380, EntityId = 82, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 1, Y = 1, Icon = StringDecoder.Decode(-56709066), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1381, EntityId = 83, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1288, X = 2, Y = 1, Icon = StringDecoder.Decode(-56709096), Color = new Warehouse.Business.ColorSetting(167, 15, 17) },
            new Entity { Id = 1382, EntityId = 66, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 3, Y = 0, Icon = StringDecoder.Decode(-56709045) },
            new Entity { Id = 1383, EntityId = 67, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 4, Y = 0, Icon = StringDecoder.Decode(-56708951) },
            new Entity { Id = 1384, EntityId = 68, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 0, Y = 1, Icon = StringDecoder.Decode(-56708977) },
            new Entity { Id = 1385, EntityId = 63, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 0, Y = 0, Icon = StringDecoder.Decode(-56708882) },
            new Entity { Id = 1386, EntityId = 64, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 1, Y = 0, Icon = StringDecoder.Decode(-56708915) },
            new Entity { Id = 1387, EntityId = 65, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 2, Y = 0, Icon = StringDecoder.Decode(-56708818) },
            new Entity { Id = 1388, EntityId = 72, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 4, Y = 1, Icon = StringDecoder.Decode(-56708852) },
            new Entity { Id = 1389, EntityId = 73, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 0, Y = 2, Icon = StringDecoder.Decode(-56708751) },
            new Entity { Id = 1390, EntityId = 74, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 1, Y = 2, Icon = StringDecoder.Decode(-56708783) },
            new Entity { Id = 1391, EntityId = 69, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 1, Y = 1, Icon = StringDecoder.Decode(-56708692) },
            new Entity { Id = 1392, EntityId = 70, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 2, Y = 1, Icon = StringDecoder.Decode(-56708714) },
            new Entity { Id = 1393, EntityId = 71, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1287, X = 3, Y = 1, Icon = StringDecoder.Decode(-56708613) },
            new Entity { Id = 1394, EntityId = 210, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 0, Y = 3, Icon = StringDecoder.Decode(-56708651) },
            new Entity { Id = 1395, EntityId = 171, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 0, Y = 2, Icon = StringDecoder.Decode(-56707524) },
            new Entity { Id = 1396, EntityId = 170, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 4, Y = 1, Icon = StringDecoder.Decode(-56707481) },
            new Entity { Id = 1397, EntityId = 169, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 3, Y = 1, Icon = StringDecoder.Decode(-56707513) },
            new Entity { Id = 1398, EntityId = 174, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 3, Y = 2, Icon = StringDecoder.Decode(-56707413) },
            new Entity { Id = 1399, EntityId = 173, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 2, Y = 2, Icon = StringDecoder.Decode(-56707447) },
            new Entity { Id = 1400, EntityId = 172, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 1, Y = 2, Icon = StringDecoder.Decode(-56707350) },
            new Entity { Id = 1401, EntityId = 165, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 4, Y = 0, Icon = StringDecoder.Decode(-56707384) },
            new Entity { Id = 1402, EntityId = 164, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 3, Y = 0, Icon = StringDecoder.Decode(-56707283) },
            new Entity { Id = 1403, EntityId = 163, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 2, Y = 0, Icon = StringDecoder.Decode(-56707316) },
            new Entity { Id = 1404, EntityId = 168, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 2, Y = 1, Icon = StringDecoder.Decode(-56707210) },
            new Entity { Id = 1405, EntityId = 167, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 1, Y = 1, Icon = StringDecoder.Decode(-56707237) },
            new Entity { Id = 1406, EntityId = 166, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 0, Y = 1, Icon = StringDecoder.Decode(-56707143) },
            new Entity { Id = 1407, EntityId = 175, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 4, Y = 2, Icon = StringDecoder.Decode(-56707176) },
            new Entity { Id = 1408, EntityId = 184, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 3, Y = 4, Icon = StringDecoder.Decode(-56707080) },
            new Entity { Id = 1409, EntityId = 183, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 2, Y = 4, Icon = StringDecoder.Decode(-56707112) },
            new Entity { Id = 1410, EntityId = 182, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 1, Y = 4, Icon = StringDecoder.Decode(-56708089) },
            new Entity { Id = 1411, EntityId = 187, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 1, Y = 5, Icon = StringDecoder.Decode(-56707996) },
            new Entity { Id = 1412, EntityId = 186, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 0, Y = 5, Icon = StringDecoder.Decode(-56708023) },
            new Entity { Id = 1413, EntityId = 185, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 4, Y = 4, Icon = StringDecoder.Decode(-56707922) },
            new Entity { Id = 1414, EntityId = 178, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 2, Y = 3, Icon = StringDecoder.Decode(-56707953) },
            new Entity { Id = 1415, EntityId = 177, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 1, Y = 3, Icon = StringDecoder.Decode(-56707857) },
            new Entity { Id = 1416, EntityId = 176, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 0, Y = 3, Icon = StringDecoder.Decode(-56707894) },
            new Entity { Id = 1417, EntityId = 181, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 0, Y = 4, Icon = StringDecoder.Decode(-56707794) },
            new Entity { Id = 1418, EntityId = 180, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 4, Y = 3, Icon = StringDecoder.Decode(-56707821) },
            new Entity { Id = 1419, EntityId = 179, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 3, Y = 3, Icon = StringDecoder.Decode(-56707727) },
            new Entity { Id = 1420, EntityId = 162, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 1, Y = 0, Icon = StringDecoder.Decode(-56707753) },
            new Entity { Id = 1421, EntityId = 257, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 2, Y = 2, Icon = StringDecoder.Decode(-56707653) },
            new Entity { Id = 1422, EntityId = 256, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 1, Y = 2, Icon = StringDecoder.Decode(-56707686) },
            new Entity { Id = 1423, EntityId = 255, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 0, Y = 2, Icon = StringDecoder.Decode(-56707637) },
            new Entity { Id = 1424, EntityId = 260, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 0, Y = 3, Icon = StringDecoder.Decode(-56706509) },
            new Entity { Id = 1425, EntityId = 259, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 4, Y = 2, Icon = StringDecoder.Decode(-56706539) },
            new Entity { Id = 1426, EntityId = 258, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 3, Y = 2, Icon = StringDecoder.Decode(-56706433) },
            new Entity { Id = 1427, EntityId = 251, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 1, Y = 1, Icon = StringDecoder.Decode(-56706400) },
            new Entity { Id = 1428, EntityId = 250, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 0, Y = 1, Icon = StringDecoder.Decode(-56706423) },
            new Entity { Id = 1429, EntityId = 249, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 4, Y = 0, Icon = StringDecoder.Decode(-56706324) },
            new Entity { Id = 1430, EntityId = 254, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 4, Y = 1, Icon = StringDecoder.Decode(-56706352) },
            new Entity { Id = 1431, EntityId = 253, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 3, Y = 1, Icon = StringDecoder.Decode(-56706248) },
            new Entity { Id = 1432, EntityId = 252, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 2, Y = 1, Icon = StringDecoder.Decode(-56706276) },
            new Entity { Id = 1433, EntityId = 261, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 1, Y = 3, Icon = StringDecoder.Decode(-56706238) },
            new Entity { Id = 1434, EntityId = 248, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 3, Y = 0, Icon = StringDecoder.Decode(-56706139) },
            new Entity { Id = 1435, EntityId = 155, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1294, X = 2, Y = 0, Icon = StringDecoder.Decode(-56706161) },
            new Entity { Id = 1436, EntityId = 154, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1294, X = 1, Y = 0, Icon = StringDecoder.Decode(-56706063) },
            new Entity { Id = 1437, EntityId = 161, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 0, Y = 0, Icon = StringDecoder.Decode(-56706088) },
            new Entity { Id = 1438, EntityId = 246, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 1, Y = 0, Icon = StringDecoder.Decode(-56707010) },
            new Entity { Id = 1439, EntityId = 247, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 2, Y = 0, Icon = StringDecoder.Decode(-56706976) },
            new Entity { Id = 1440, EntityId = 264, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 4, Y = 3, Icon = StringDecoder.Decode(-56706999) },
            new Entity { Id = 1441, EntityId = 263, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 3, Y = 3, Icon = StringDecoder.Decode(-56706904) },
            new Entity { Id = 1442, EntityId = 262, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 2, Y = 3, Icon = StringDecoder.Decode(-56706929) },
            new Entity { Id = 1443, EntityId = 153, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1294, X = 0, Y = 0, Icon = StringDecoder.Decode(-56706830) },
            new Entity { Id = 1444, EntityId = 266, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 1, Y = 4, Icon = StringDecoder.Decode(-56706864) },
            new Entity { Id = 1445, EntityId = 265, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 0, Y = 4, Icon = StringDecoder.Decode(-56706763) },
            new Entity { Id = 1446, EntityId = 243, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 0, Y = 5, Icon = StringDecoder.Decode(-56706785) },
            new Entity { Id = 1447, EntityId = 242, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 4, Y = 4, Icon = StringDecoder.Decode(-56706746) },
            new Entity { Id = 1448, EntityId = 241, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 3, Y = 4, Icon = StringDecoder.Decode(-56706651) },
            new Entity { Id = 1449, EntityId = 196, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 1, Y = 0, Icon = StringDecoder.Decode(-56706675) },
            new Entity { Id = 1450, EntityId = 195, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 0, Y = 0, Icon = StringDecoder.Decode(-56706579) },
            new Entity { Id = 1451, EntityId = 244, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 1, Y = 5, Icon = StringDecoder.Decode(-56706605) },
            new Entity { Id = 1452, EntityId = 237, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 4, Y = 3, Icon = StringDecoder.Decode(-56705481) },
            new Entity { Id = 1453, EntityId = 236, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 3, Y = 3, Icon = StringDecoder.Decode(-56705511) },
            new Entity { Id = 1454, EntityId = 235, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 2, Y = 3, Icon = StringDecoder.Decode(-56705410) },
            new Entity { Id = 1455, EntityId = 240, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 2, Y = 4, Icon = StringDecoder.Decode(-56705444) },
            new Entity { Id = 1456, EntityId = 239, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 1, Y = 4, Icon = StringDecoder.Decode(-56705404) },
            new Entity { Id = 1457, EntityId = 238, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 0, Y = 4, Icon = StringDecoder.Decode(-56705302) },
            new Entity { Id = 1458, EntityId = 197, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 2, Y = 0, Icon = StringDecoder.Decode(-56705330) },
            new Entity { Id = 1459, EntityId = 206, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 1, Y = 2, Icon = StringDecoder.Decode(-56705221) },
            new Entity { Id = 1460, EntityId = 205, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 0, Y = 2, Icon = StringDecoder.Decode(-56705255) },
            new Entity { Id = 1461, EntityId = 204, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 4, Y = 1, Icon = StringDecoder.Decode(-56705159) },
            new Entity { Id = 1462, EntityId = 209, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 4, Y = 2, Icon = StringDecoder.Decode(-56705188) },
            new Entity { Id = 1463, EntityId = 208, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 3, Y = 2, Icon = StringDecoder.Decode(-56705142) },
            new Entity { Id = 1464, EntityId = 207, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 2, Y = 2, Icon = StringDecoder.Decode(-56705048) },
            new Entity { Id = 1465, EntityId = 200, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 0, Y = 1, Icon = StringDecoder.Decode(-56705070) },
            new Entity { Id = 1466, EntityId = 199, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 4, Y = 0, Icon = StringDecoder.Decode(-56705998) },
            new Entity { Id = 1467, EntityId = 198, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 3, Y = 0, Icon = StringDecoder.Decode(-56706028) },
            new Entity { Id = 1468, EntityId = 203, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 3, Y = 1, Icon = StringDecoder.Decode(-56705925) },
            new Entity { Id = 1469, EntityId = 202, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 2, Y = 1, Icon = StringDecoder.Decode(-56705959) },
            new Entity { Id = 1470, EntityId = 201, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1291, X = 1, Y = 1, Icon = StringDecoder.Decode(-56705864) },
            new Entity { Id = 1471, EntityId = 234, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 1, Y = 3, Icon = StringDecoder.Decode(-56705895) },
            new Entity { Id = 1472, EntityId = 194, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 5, Y = 3, Icon = StringDecoder.Decode(-56705800) },
            new Entity { Id = 1473, EntityId = 220, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 2, Y = 0, Icon = StringDecoder.Decode(-56705827) },
            new Entity { Id = 1474, EntityId = 219, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 1, Y = 0, Icon = StringDecoder.Decode(-56705781) },
            new Entity { Id = 1475, EntityId = 218, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 0, Y = 0, Icon = StringDecoder.Decode(-56705683) },
            new Entity { Id = 1476, EntityId = 190, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 4, Y = 5, Icon = StringDecoder.Decode(-56705697) },
            new Entity { Id = 1477, EntityId = 189, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 3, Y = 5, Icon = StringDecoder.Decode(-56705601) },
            new Entity { Id = 1478, EntityId = 188, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 2, Y = 5, Icon = StringDecoder.Decode(-56705636) },
            new Entity { Id = 1479, EntityId = 193, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 5, Y = 2, Icon = StringDecoder.Decode(-56705600) },
            new Entity { Id = 1480, EntityId = 192, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 5, Y = 1, Icon = StringDecoder.Decode(-56712671) },
            new Entity { Id = 1481, EntityId = 191, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1295, X = 5, Y = 0, Icon = StringDecoder.Decode(-56712703) },
            new Entity { Id = 1482, EntityId = 221, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 3, Y = 0, Icon = StringDecoder.Decode(-56712605) },
            new Entity { Id = 1483, EntityId = 230, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 2, Y = 2, Icon = StringDecoder.Decode(-56712634) },
            new Entity { Id = 1484, EntityId = 229, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 1, Y = 2, Icon = StringDecoder.Decode(-56712529) },
            new Entity { Id = 1485, EntityId = 228, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 0, Y = 2, Icon = StringDecoder.Decode(-56712563) },
            new Entity { Id = 1486, EntityId = 233, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 0, Y = 3, Icon = StringDecoder.Decode(-56712468) },
            new Entity { Id = 1487, EntityId = 232, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 4, Y = 2, Icon = StringDecoder.Decode(-56712491) },
            new Entity { Id = 1488, EntityId = 231, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 3, Y = 2, Icon = StringDecoder.Decode(-56712391) },
            new Entity { Id = 1489, EntityId = 245, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1293, X = 0, Y = 0, Icon = StringDecoder.Decode(-56712349) },
            new Entity { Id = 1490, EntityId = 223, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 0, Y = 1, Icon = StringDecoder.Decode(-56712384) },
            new Entity { Id = 1491, EntityId = 222, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 4, Y = 0, Icon = StringDecoder.Decode(-56712282) },
            new Entity { Id = 1492, EntityId = 227, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 4, Y = 1, Icon = StringDecoder.Decode(-56712311) },
            new Entity { Id = 1493, EntityId = 226, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 3, Y = 1, Icon = StringDecoder.Decode(-56712211) },
            new Entity { Id = 1494, EntityId = 225, Type = StringDecoder.Decode(-56720107), ParentEntityId = 1292, X = 2, Y = 1, Icon = StringDecoder.Decode(-56712240) }
        };

        // AlternateEntities holds this array as built, in declaration order rather than sorted by
        // Id or Order. For example, the four Order-only entries appear as 1, 3, 0, 2, so a reader
        // that needs them ranked has to sort them by Order itself.
        AlternateEntities = entities;

    }
}
