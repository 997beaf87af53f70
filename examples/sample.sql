-- A small sample project for the example: one unit and one short bill document.
INSERT INTO prjs (prjid, prjMethodMode, prjDistributed) VALUES (1, 0, false);
INSERT INTO dtxm (prjid, DtxmID, DtxmName) VALUES (1, 1, '1#楼');
INSERT INTO prjBillData (prjid, BillDataID, Dtxmid, BillDataCode, BillDataName, IsDistributed, BillDataDoc)
VALUES (1, 1, 1, 'A1', '土建工程', false, '<BillData>
<Bill><BillId>1</BillId><PageId>1</PageId><OrderCode>0</OrderCode><Units>1</Units><BillName>分部分项工程</BillName></Bill>
<Bill><BillId>2</BillId><PageId>1</PageId><OrderCode>1</OrderCode><Units>2</Units><BillName>混凝土及钢筋混凝土工程</BillName></Bill>
<Bill><BillId>3</BillId><PageId>1</PageId><OrderCode>2</OrderCode><Units>m3</Units><Code>010401001001</Code>
<BillName>带形基础</BillName><Amount>35.6</Amount><BillMRCJ>商品混凝土C30</BillMRCJ><MMatPrice>410</MMatPrice>
<bFixedPrice>true</bFixedPrice></Bill>
<Bill><BillId>4</BillId><PageId>1</PageId><OrderCode>3</OrderCode><Units>m3</Units><Code>010403001001</Code>
<BillName>矩形梁</BillName><Amount>12.2</Amount></Bill>
<Character><BillId>3</BillId><CharacterId>1</CharacterId><CharacterName>混凝土强度等级</CharacterName><CharacterValue>C30</CharacterValue></Character>
<WorkInfo><BillId>3</BillId><WorkInfoID>1</WorkInfoID><WorkContent>混凝土制作、运输、浇筑、振捣、养护</WorkContent></WorkInfo>
<MajorRCJ><BillId>3</BillId><MajorRCJInfoID>1</MajorRCJInfoID><MajorRCJCode>040205</MajorRCJCode><MajorRCJName>商品混凝土C30</MajorRCJName>
<MajorRCJDescription></MajorRCJDescription><MajorRCJUnits>m3</MajorRCJUnits><Price>410</Price><Amount>36.2</Amount>
<bFixedPrice>true</bFixedPrice><bDZCL>false</bDZCL><MajorRCJAttrib>材料</MajorRCJAttrib></MajorRCJ>
<Page><PageId>1</PageId></Page>
<Head><HeadID>1</HeadID><HeadName>清单</HeadName></Head>
<Head><HeadID>2</HeadID><HeadName>分部</HeadName></Head>
<BillDataProperty><BillFileName>土建工程</BillFileName><BillCode>A1</BillCode><PageSize>30</PageSize>
<IsDistributed>false</IsDistributed><BillFileVersion>2</BillFileVersion></BillDataProperty>
</BillData>');
